/*
 * Handles a group deletion request. The group id string in "gid" goes to the drive port service,
 * and the answer echoes that id with the service's success flag under the "group-delete" event.
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class DeleteGroupHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly ILogger<DeleteGroupHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public DeleteGroupHandler(DrivePortService drivePortService, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<DeleteGroupHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        /// <summary>
        /// The id is passed on as a raw string and is not parsed here, so any format check is left
        /// to the service; the echoed gid is the same string the client sent.
        /// </summary>
        public override object CreateAnswer(JObject data, string sender)
        {
            bool success = _drivePortService.DeleteGroup(data.Value<string>("gid"));

            return new
            {
                @event = "group-delete",
                gid = data.Value<string>("gid"),
                success = success
            };
        }
    }
}
