/*
 * Applies a downward motor velocity from a client message to one drive port. The port is found in
 * DrivePortService by matching its AlternativeUid to the message "id", and DrivePortConfigUpdater
 * applies the value. The reply is an empty object.
 */
using System.Linq;

using DrivePortNetService.Services;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class MotorVelocityDownChangeHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly DrivePortConfigUpdater _drivePortConfigUpdater;
        private readonly ILogger<MotorVelocityDownChangeHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public MotorVelocityDownChangeHandler(
            DrivePortService drivePortService,
            DrivePortConfigUpdater drivePortConfigUpdater,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<MotorVelocityDownChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _drivePortConfigUpdater = drivePortConfigUpdater;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // First throws InvalidOperationException when no port matches, for example when "id"
            // is missing and reads as null.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));
            // A missing "velocity" reads as 0, since Value<int> yields the default for an absent
            // key.
            _drivePortConfigUpdater.MotorVelocityDown(drivePort, data.Value<int>("velocity"));
            return new { };
        }
    }
}
