/*
 * Renames the active project when the message carries a non-blank "projectName". It then answers
 * with the active project's name, id, creation date and theme from DrivePortProjectService.
 */
using DrivePortNetService.Services;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class ProjectChangeHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortProjectService _drivePortProjectService;

        protected override bool MasterAccessRequired => false;
        protected override bool SendAnswerToAll => true;

        public ProjectChangeHandler(
            DrivePortProjectService drivePortProjectService,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<ProjectChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortProjectService = drivePortProjectService;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // The null-conditional covers a null payload. A missing, empty or whitespace-only name
            // skips the rename, but the current project details are still returned, so clients can
            // send an empty message to read the state.
            if (data?.Value<string>("projectName") is { } str && !string.IsNullOrWhiteSpace(str))
            {
                _drivePortProjectService.UpdateProjectName(str);
            }
            return new
            {
                activeProject = new
                {
                    projectName = _drivePortProjectService.ProjectName,
                    projectId = _drivePortProjectService.ProjectId,
                    creationDate = _drivePortProjectService.CreationDate,
                    appTheme = _drivePortProjectService.AppTheme
                }
            };
        }
    }
}
