/*
 * Sets the movement-invert flag of one drive port from a client message. The port is matched by
 * AlternativeUid against "id", the "state" boolean goes to DrivePortConfigUpdater, and the reply
 * is an empty object.
 */
using System.Linq;

using DrivePortNetService.Services;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class MovementInvertChangeHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly DrivePortConfigUpdater _drivePortConfigUpdater;
        private readonly ILogger<MovementInvertChangeHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public MovementInvertChangeHandler(
            DrivePortService drivePortService,
            DrivePortConfigUpdater drivePortConfigUpdater,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<MovementInvertChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _drivePortConfigUpdater = drivePortConfigUpdater;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // No match throws InvalidOperationException from First, so the update never runs
            // against a wrong or absent port.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));
            // A missing "state" reads as false, which clears the invert flag.
            _drivePortConfigUpdater.MovementInvert(drivePort, data.Value<bool>("state"));
            return new { };
        }
    }
}
