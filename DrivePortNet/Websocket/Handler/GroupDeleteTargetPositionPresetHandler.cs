/*
 * Removes a named target position preset from a group and answers with the group's remaining
 * presets. The group is found by parsing "gid" as a Guid, and the preset by exact name match on
 * "presetName". The answer is the group's own preset collection after the removal, returned by
 * reference rather than as a copy, and without an event wrapper.
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class GroupDeleteTargetPositionPresetHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly SystemStateService _systemStateService;
        private readonly DrivePortWsHandler _drivePortWsHandler;
        private readonly ILogger<GroupDeleteTargetPositionPresetHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public GroupDeleteTargetPositionPresetHandler(DrivePortService drivePortService, SystemStateService systemStateService, DrivePortWsHandler drivePortWsHandler, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<GroupDeleteTargetPositionPresetHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _systemStateService = systemStateService;
            _drivePortWsHandler = drivePortWsHandler;
            _logger = logger;
        }

        /// <summary>
        /// Single throws when nothing matches and also when more than one item matches. A gid
        /// shared by two groups, or a preset name used twice in the group, therefore makes the
        /// request fail and leaves the presets as they were.
        /// </summary>
        public override object CreateAnswer(JObject data, string sender)
        {
            // actual extraction of parameters
            string presetName = data.Value<string>("presetName");
            // Guid.Parse throws on a missing or malformed gid before any group is searched.
            Guid groupId = Guid.Parse(data.Value<string>("gid"));
            // get selected group by ID
            var selectedGroup = _drivePortService.Groups.Single(
                g => g.Id == groupId);
            // get single preset by name 
            var presetToDelete = selectedGroup.TargetPositionPresets.Single(
                ps => ps.Name == presetName);
            // remove that preset 
            selectedGroup.TargetPositionPresets.Remove(presetToDelete);
            // return the list of presets
            return selectedGroup.TargetPositionPresets;
        }
    }
}
