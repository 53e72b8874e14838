/*
 * Serves the topic "allGroups", which the resolver maps to this class by upper-casing the first
 * letter and adding "Handler"; the instance comes from the service container.
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    /// <summary>
    /// Answers the sender with every group as the service holds it now.
    /// </summary>
    public class AllGroupsHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly ILogger<AllGroupsHandler> _logger;

        protected override bool MasterAccessRequired => false;
        protected override bool SendAnswerToAll => false;

        public AllGroupsHandler(DrivePortService drivePortService,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<AllGroupsHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // Ignores the request data; groups go out under "groups" with their own property
            // names, such as Id and MaximumLoadDiffEnabled, which the tests read.
            return new { groups = _drivePortService.Groups };
        }
    }
}
