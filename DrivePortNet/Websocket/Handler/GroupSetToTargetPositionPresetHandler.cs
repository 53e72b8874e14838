/*
 * Sends each drive port named in a group's preset toward its stored target position. The group and
 * preset are found by gid and presetName, and the preset's ports are checked against the group's
 * current members. Each port then gets the preset value as its target and TARGET as its direction.
 * Unlike the reset handler, no chain length is written here.
 */
using System;
using System.Linq;
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class GroupSetToTargetPositionPresetHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly SystemStateService _systemStateService;
        private readonly DrivePortWsHandler _drivePortWsHandler;
        private readonly ILogger<GroupSetToTargetPositionPresetHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public GroupSetToTargetPositionPresetHandler(DrivePortService drivePortService,
            SystemStateService systemStateService, DrivePortWsHandler drivePortWsHandler,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<GroupSetToTargetPositionPresetHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _systemStateService = systemStateService;
            _drivePortWsHandler = drivePortWsHandler;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            var presetName = data.Value<string>("presetName");
            var groupId = Guid.Parse(data.Value<string>("gid"));
            // Single throws when the group, or a preset of that name, is missing or duplicated.
            // The new preset handler replaces presets with the same name, so a saved name stays
            // unique in the list.
            var group = _drivePortService.Groups.Single(g => g.Id == groupId);
            var preset = group.TargetPositionPresets.Single(ps => ps.Name == presetName);
            var drivePortsInGroup = _drivePortService.DrivePorts.Where(d => d.GroupId == groupId).ToList();
            var presetDrivePortIds = preset.Targets.Select(t => t.DrivePortId).ToList();
            // Ports are matched by the inner Id of their drive port IDs. One preset port no longer
            // in the group rejects the whole request before any port moves. An empty preset passes
            // and moves nothing.
            if (!presetDrivePortIds.All(drivePortId =>
                drivePortsInGroup.Any(d => d.Id.Id == drivePortId.Id)))
            {
                throw new InvalidOperationException(
                    $"Not all drive ports in the preset '{presetName}' are part of the group with ID '{groupId}'.");
            }

            preset.Targets.ForEach(t =>
            {
                // Ports are started one at a time without rollback. A failure on a later target
                // leaves earlier ports already driving to their preset values.
                var drivePort = _drivePortService.DrivePorts.Single(d => d.Id.Id == t.DrivePortId.Id);
                // The target is set before the direction switches to TARGET. The drive then
                // starts toward the new value rather than an old one.
                _drivePortService.UpdateDrivePortTargetposition(drivePort, t.TargetPosition);
                _drivePortService.UpdateDrivePortDirection(drivePort, DrivePortDirection.TARGET);
            });
            return new { };
        }
    }
}
