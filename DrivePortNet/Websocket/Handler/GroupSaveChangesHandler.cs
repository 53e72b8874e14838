/*
 * Overwrites the editable settings of an existing group from the payload and answers with the
 * group's full settings. Name, color, both limits and the non-simultaneous movement flag come from
 * the request. Disabled is not changed here but is still returned under the group key.
 */
using System.Linq;
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class GroupSaveChangesHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly ILogger<GroupSaveChangesHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public GroupSaveChangesHandler(DrivePortService drivePortService,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<GroupSaveChangesHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // gid is matched against Guid.ToString(), which is lowercase and hyphenated. An
            // uppercase or braced gid therefore matches no group, and First throws before any
            // field changes.
            var group = _drivePortService.Groups.First(g => g.Id.ToString() == data.Value<string>("gid"));
            group.Name = data.Value<string>("name");
            group.GroupColor = data.Value<string>("color");
            // Fields are set one after another. A value here that fails to convert to int leaves
            // name and color already changed.
            group.MaximumLoadDiff = data.Value<int>("maxLoadDiff");
            group.NonSimultaneousMovement = data.Value<bool>("nonSimultaneousMovement");
            group.MaximumPositionDiff = data.Value<int>("maxPosDiff");
            return new
            {
                group = new
                {
                    id = group.Id.ToString(),
                    name = group.Name,
                    color = group.GroupColor,
                    maxLoadDiff = group.MaximumLoadDiff,
                    nonSimultaneousMovement = group.NonSimultaneousMovement,
                    maxPosDiff = group.MaximumPositionDiff,
                    disabled = group.Disabled
                }
            };
        }
    }
}
