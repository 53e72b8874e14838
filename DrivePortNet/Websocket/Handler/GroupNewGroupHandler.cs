/*
 * Creates a new drive port group through DrivePortService and answers with that group's settings.
 * CreateAnswer reads neither the payload nor the sender, so each call adds one more group. The
 * answer puts the fields under a data key, with keys like those the save handler reads back.
 */
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class GroupNewGroupHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly ILogger<GroupNewGroupHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public GroupNewGroupHandler(DrivePortService drivePortService,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<GroupNewGroupHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // AddGroup chooses the name, colour and limits, so the answer shows whatever defaults
            // it assigned. The Guid is sent as a string.
            var newGroup = _drivePortService.AddGroup();
            return new
            {
                data = new
                {
                    id = newGroup.Id.ToString(),
                    name = newGroup.Name,
                    color = newGroup.GroupColor,
                    maxLoadDiff = newGroup.MaximumLoadDiff,
                    nonSimultaneousMovement = newGroup.NonSimultaneousMovement,
                    maxPosDiff = newGroup.MaximumPositionDiff,
                    disabled = newGroup.Disabled
                }
            };
        }
    }
}
