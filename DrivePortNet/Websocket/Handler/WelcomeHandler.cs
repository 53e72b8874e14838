/*
 * Websocket event handler that answers a client with the project's current theme, name, id and
 * creation date, read from the project service at the time of the call. It needs no master access,
 * and its answer is not flagged to go to all.
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class WelcomeHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortProjectService _drivePortProjectService;

        public WelcomeHandler(DrivePortProjectService drivePortProjectService,
            DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<WelcomeHandler> logger)
            : base(drivePortMasterAccessManager, logger)
        {
            _drivePortProjectService = drivePortProjectService;
        }

        protected override bool MasterAccessRequired => false;

        protected override bool SendAnswerToAll => false;

        public override object CreateAnswer(JObject data, string sender)
        {
            // The fields are nested under Welcome, and the project name is sent as Title.
            return new
            {
                Welcome = new
                { Theme = _drivePortProjectService.AppTheme, Title = _drivePortProjectService.ProjectName, ProjectId = _drivePortProjectService.ProjectId, CreationDate = _drivePortProjectService.CreationDate }
            };
        }
    }
}
