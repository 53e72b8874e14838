/*
 * Switches the length sensor setting of one drive port. The port is looked up by the alternative
 * uid in "id", and the config updater receives it with the boolean "state". The answer is a bare
 * "driveport-length-sensor" event.
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class DrivePortLengthSensorChangeHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly DrivePortConfigUpdater _drivePortConfigUpdater;
        private readonly ILogger<DrivePortLengthSensorChangeHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public DrivePortLengthSensorChangeHandler(DrivePortService drivePortService, DrivePortConfigUpdater drivePortConfigUpdater, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<DrivePortLengthSensorChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _drivePortConfigUpdater = drivePortConfigUpdater;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // An unknown id makes First throw InvalidOperationException before the updater is
            // reached.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));

            _drivePortConfigUpdater.LengthSensor(drivePort, data.Value<bool>("state"));

            // The answer holds only the event name, with no port id or resulting setting.
            return new
            {
                @event = "driveport-length-sensor",
            };
        }
    }
}
