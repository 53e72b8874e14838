/*
 * Loads a saved project named by the message's "fileName" and answers with the active project's
 * details. The name must match a file listed by ListAvailableProjects, so an unknown or missing
 * name loads nothing and the current project is returned. A failed load sends a warning hint to
 * the requester through DrivePortWsHandler.
 */
using System.Linq;

using DrivePortNetService.Services;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class ProjectLoadHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortProjectService _drivePortProjectService;
        private readonly DrivePortWsHandler _drivePortWsHandler;

        protected override bool MasterAccessRequired => false;
        protected override bool SendAnswerToAll => true;

        public ProjectLoadHandler(DrivePortProjectService drivePortProjectService, DrivePortWsHandler drivePortWsHandler, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<ProjectLoadHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortProjectService = drivePortProjectService;
            _drivePortWsHandler = drivePortWsHandler;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            var fileName = data.Value<string>("fileName");
            // A null fileName short-circuits, so the project list is read only when a name was
            // given.
            var isAvailable = fileName != null
                && _drivePortProjectService.ListAvailableProjects().Any(p => p.FileName == fileName);
            // A snapshot is taken before and after the load attempt, whether or not a load
            // actually happens.
            _drivePortProjectService.CreateProjectSnapshot();
            if (isAvailable && !_drivePortProjectService.TryLoadProject(fileName, out var errorMessage))
            {
                // The hint goes only to the sender and is awaited synchronously before the answer
                // is built.
                _drivePortWsHandler.SendHint(sender, "Project not loaded", errorMessage, "warning", "").Wait();
            }
            _drivePortProjectService.CreateProjectSnapshot();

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
