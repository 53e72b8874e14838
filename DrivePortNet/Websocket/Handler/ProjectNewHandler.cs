/*
 * Starts a new project in DrivePortProjectService and answers with its name, id, creation date and
 * theme.
 */
using DrivePortNetService.Services;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class ProjectNewHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortProjectService _drivePortProjectService;

        protected override bool MasterAccessRequired => false;
        protected override bool SendAnswerToAll => true;

        public ProjectNewHandler(DrivePortProjectService drivePortProjectService, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<ProjectNewHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortProjectService = drivePortProjectService;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // A null payload or missing "projectName" passes an empty string to NewProject, never
            // null.
            var projectName = data?.Value<string>("projectName") ?? string.Empty;
            // The snapshot runs before NewProject, while the previous project is still active.
            _drivePortProjectService.CreateProjectSnapshot();
            _drivePortProjectService.NewProject(projectName);

            // The answer is read after NewProject, so it describes the newly created project.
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
