/*
 * Answers with the saved projects listed by DrivePortProjectService, each reduced to file name,
 * project name and a date; the request payload is not read.
 */
using System.Linq;

using DrivePortNetService.Services;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class ProjectListAvailableHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortProjectService _drivePortProjectService;

        protected override bool MasterAccessRequired => false;
        protected override bool SendAnswerToAll => false;

        public ProjectListAvailableHandler(DrivePortProjectService drivePortProjectService, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<ProjectListAvailableHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortProjectService = drivePortProjectService;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            var items = _drivePortProjectService.ListAvailableProjects()
                .Select(p => new { fileName = p.FileName, projectName = p.ProjectName, creationDate = p.LastWriteTime })
                .ToList();
            // With no saved projects the answer carries an empty projects array.
            return new { projectListAvailable = new { projects = items } };
        }
    }
}
