/*
 * Sets a drive port's target position. The port is found by the alternative uid in "id", and the
 * integer "targetposition" goes to the drive port service. The answer reports the port id and its
 * target position under "driveport-target-position".
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class DrivePortTargetPositionChangeHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly ILogger<DrivePortTargetPositionChangeHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public DrivePortTargetPositionChangeHandler(DrivePortService drivePortService, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<DrivePortTargetPositionChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // First throws InvalidOperationException when no port matches the id, so the service
            // is never called for an unknown port.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));

            _drivePortService.UpdateDrivePortTargetposition(drivePort, data.Value<int>("targetposition"));

            // targetposition is read back from the port after the update and sent as a string
            // through ToString, not as the number received.
            return new
            {
                @event = "driveport-target-position",
                id = drivePort.Id.AlternativeUid,
                targetposition = drivePort.TargetPosition.ToString(),
            };
        }
    }
}
