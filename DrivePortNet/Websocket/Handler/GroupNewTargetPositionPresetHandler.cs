/*
 * Saves the current chain lengths of a group's drive ports as a named target position preset on
 * that group. CreateAnswer reads presetName and gid from the payload and snapshots each drive port
 * whose GroupId matches. It then swaps the preset into the group's list and answers with the
 * group's whole preset list. The set and reset handlers later look presets up in that list by
 * name.
 */
using System;
using System.Linq;
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class GroupNewTargetPositionPresetHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly SystemStateService _systemStateService;
        private readonly DrivePortWsHandler _drivePortWsHandler;
        private readonly ILogger<GroupNewTargetPositionPresetHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public GroupNewTargetPositionPresetHandler(DrivePortService drivePortService,
            SystemStateService systemStateService, DrivePortWsHandler drivePortWsHandler,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<GroupNewTargetPositionPresetHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _systemStateService = systemStateService;
            _drivePortWsHandler = drivePortWsHandler;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // A preset saved under a name the group already has replaces that preset, so the Single
            // lookups in the set, reset and delete handlers find one.
            var presetName = data.Value<string>("presetName");
            // Guid.Parse throws when gid is missing or is not a Guid, before any port or group is
            // read.
            var groupId = Guid.Parse(data.Value<string>("gid"));
            var newPreset = new TargetPositionGroupPreset
            {
                Name = presetName,
                GroupId = groupId,
                Targets = _drivePortService.DrivePorts.Where(d => d.GroupId == groupId).Select(d =>
                    new TargetPositionPreset
                    {
                        DrivePortId = d.Id,
                        TargetPosition = d.State.LengthSensorEnabled
                            ? d.State.ChainLengthSensorBased
                            : d.State.ChainLengthTimeBased
                    }).ToList()
            };
            // The group is looked up only after the snapshot is built. Single throws if no group,
            // or more than one, has this Id, and nothing has been stored by then.
            var group = _drivePortService.Groups.Single(g => g.Id == groupId);
            group.TargetPositionPresets.RemoveAll(ps => ps.Name == presetName);
            group.TargetPositionPresets.Add(newPreset);
            return group.TargetPositionPresets;
        }
    }
}
