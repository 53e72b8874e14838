/*
 * Applies an upward motor velocity to the drive port whose AlternativeUid equals the message "id",
 * using DrivePortConfigUpdater, and replies with an empty object.
 */
using System.Linq;

using DrivePortNetService.Services;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class MotorVelocityUpChangeHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortRegistry;
        private readonly DrivePortConfigUpdater _drivePortConfigUpdater;
        private readonly ILogger<MotorVelocityUpChangeHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public MotorVelocityUpChangeHandler(
            DrivePortService drivePortRegistry,
            DrivePortConfigUpdater drivePortConfigUpdater,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<MotorVelocityUpChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortRegistry = drivePortRegistry;
            _drivePortConfigUpdater = drivePortConfigUpdater;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // The lookup uses First, so an unknown or missing "id" throws
            // InvalidOperationException instead of skipping the update.
            var drivePort = _drivePortRegistry.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));
            // An absent "velocity" key is read as 0 and passed on unchanged.
            _drivePortConfigUpdater.MotorVelocityUp(drivePort,data.Value<int>("velocity"));
            return new { };
        }
    }
}
