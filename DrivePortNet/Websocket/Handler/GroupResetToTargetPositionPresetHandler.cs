/*
 * Applies a saved preset to a group's drive ports as their current values instead of driving them
 * there. The group and preset are found by gid and presetName, and the preset's ports are checked
 * against the group's current members. Each port is then halted, given the preset value as its
 * target, and has its chain length written through DrivePortConfigUpdater. The answer is an empty
 * object.
 */
using System;
using System.Linq;
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class GroupResetToTargetPositionPresetHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly DrivePortConfigUpdater _drivePortConfigUpdater;
        private readonly SystemStateService _systemStateService;
        private readonly DrivePortWsHandler _drivePortWsHandler;
        private readonly IConfiguration _configuration;
        private readonly ILogger<GroupResetToTargetPositionPresetHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public GroupResetToTargetPositionPresetHandler(DrivePortService drivePortService,
            DrivePortConfigUpdater drivePortConfigUpdater,
            SystemStateService systemStateService, DrivePortWsHandler drivePortWsHandler,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            IConfiguration configuration,
            ILogger<GroupResetToTargetPositionPresetHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _drivePortConfigUpdater = drivePortConfigUpdater;
            _systemStateService = systemStateService;
            _drivePortWsHandler = drivePortWsHandler;
            _configuration = configuration;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            var presetName = data.Value<string>("presetName");
            var groupId = Guid.Parse(data.Value<string>("gid"));
            var group = _drivePortService.Groups.Single(g => g.Id == groupId);
            var preset = group.TargetPositionPresets.Single(ps => ps.Name == presetName);
            var drivePortsInGroup = _drivePortService.DrivePorts.Where(d => d.GroupId == groupId).ToList();
            var presetDrivePortIds = preset.Targets.Select(t => t.DrivePortId).ToList();
            // Ports are compared by the inner Id of their drive port IDs. A port that has left the
            // group since the preset was saved fails the whole request here, before any port is
            // touched. An empty preset passes and changes nothing.
            if (!presetDrivePortIds.All(drivePortId =>
                drivePortsInGroup.Any(d => d.Id.Id == drivePortId.Id)))
            {
                throw new InvalidOperationException(
                    $"Not all drive ports in the preset '{presetName}' are part of the group with ID '{groupId}'.");
            }

            preset.Targets.ForEach(t =>
            {
                // Ports are updated one by one with no rollback. If this Single throws for a later
                // target, earlier ports stay halted with their new values.
                var drivePort = _drivePortService.DrivePorts.Single(d => d.Id.Id == t.DrivePortId.Id);
                // Halting comes first, so the port has no running direction while its target and
                // chain length are replaced.
                _drivePortService.UpdateDrivePortDirection(drivePort, DrivePortDirection.HALT);
                _drivePortService.UpdateDrivePortTargetposition(drivePort, t.TargetPosition);
                // The chain length written can differ from the stored target. With a target of
                // 150, a port with LengthSensorEnabled and ApplyDrivePortSensorBasedPositionFix
                // set to true gets 300; any other case gets 150. A missing setting reads as false.
                var targetChainLength = drivePort.State.LengthSensorEnabled &&
                                        _configuration.GetValue<bool>("ApplyDrivePortSensorBasedPositionFix")
                    ? t.TargetPosition * 2
                    : t.TargetPosition;
                _drivePortConfigUpdater.ChainLength(drivePort, targetChainLength);
            });

            return new { };
        }
    }
}
