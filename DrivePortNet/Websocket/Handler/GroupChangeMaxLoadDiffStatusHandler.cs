/*
 * Turns the maximum load difference check on or off for one group. The group is found by parsing
 * "gid" as a Guid, and its flag is set from the boolean "status". The answer reports the group id
 * and the flag as it now stands under "group-change-maxloaddiffstatus".
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class GroupChangeMaxLoadDiffStatusHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly ILogger<GroupChangeMaxLoadDiffStatusHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public GroupChangeMaxLoadDiffStatusHandler(DrivePortService drivePortService, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<GroupChangeMaxLoadDiffStatusHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // Guid.Parse sits inside the First predicate, so the gid is parsed once for each group
            // compared. A malformed gid throws, and an unknown one makes First throw
            // InvalidOperationException.
            var group = _drivePortService.Groups.First(g => g.Id == Guid.Parse(data.Value<string>("gid")));
            // The flag is written directly on the group object taken from the service, with no
            // service method involved.
            group.MaximumLoadDiffEnabled = data.Value<bool>("status");

            return new
            {
                @event = "group-change-maxloaddiffstatus",
                gid = group.Id.ToString(),
                status = group.MaximumLoadDiffEnabled,
            };
        }
    }
}
