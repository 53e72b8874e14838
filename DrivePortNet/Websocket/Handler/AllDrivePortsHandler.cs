/*
 * Serves the topic "allDrivePorts": the resolver upper-cases the topic's first letter, adds
 * "Handler" and takes this class from the service container, so it must be registered there and
 * its name fixes the topic.
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    /// <summary>
    /// Answers the sender with every drive port as the service holds it now.
    /// </summary>
    public class AllDrivePortsHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly ILogger<AllDrivePortsHandler> _logger;

        protected override bool MasterAccessRequired => false;
        protected override bool SendAnswerToAll => false;

        public AllDrivePortsHandler(DrivePortService drivePortService,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<AllDrivePortsHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // The request data is ignored; the list goes out under the key "drivePorts".
            return new { drivePorts = _drivePortService.DrivePorts };
        }
    }
}
