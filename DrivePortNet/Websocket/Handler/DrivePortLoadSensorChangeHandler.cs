/*
 * Sets the load sensor mode of one drive port. It finds the port by the alternative uid in "id"
 * and turns the "sensorType" name into a ConfigurationLoadSensorMode through EnumTools. The config
 * updater applies the mode, and the answer is only the "driveport-load-sensor" event.
 */
using Tools;
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class DrivePortLoadSensorChangeHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly DrivePortConfigUpdater _drivePortConfigUpdater;
        private readonly ILogger<DrivePortLoadSensorChangeHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public DrivePortLoadSensorChangeHandler(DrivePortService drivePortService, DrivePortConfigUpdater drivePortConfigUpdater, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<DrivePortLoadSensorChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _drivePortConfigUpdater = drivePortConfigUpdater;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // The port is looked up first, so an unknown id throws InvalidOperationException from
            // First before the sensor type name is converted.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));
            var loadSensorConfig = EnumTools.EnumFromName<ConfigurationLoadSensorMode>(data.Value<string>("sensorType"));

            _drivePortConfigUpdater.LoadSensor(drivePort, loadSensorConfig);

            // The answer names the event only; the chosen mode and the port id are not echoed.
            return new
            {
                @event = "driveport-load-sensor",
            };
        }
    }
}
