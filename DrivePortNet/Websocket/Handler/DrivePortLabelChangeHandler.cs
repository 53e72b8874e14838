/*
 * Renames a drive port. The port is found by the alternative uid in "driveport_id", and the text
 * in "newlabel" goes to the config updater. The answer reports the port id and its label under
 * "driveport-label".
 */
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class DrivePortLabelChangeHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly DrivePortConfigUpdater _drivePortConfigUpdater;
        private readonly ILogger<DrivePortLabelChangeHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public DrivePortLabelChangeHandler(DrivePortService drivePortService, DrivePortConfigUpdater drivePortConfigUpdater, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<DrivePortLabelChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _drivePortConfigUpdater = drivePortConfigUpdater;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // This handler reads the port id under "driveport_id" rather than "id"; First throws
            // InvalidOperationException if no port matches.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("driveport_id"));

            _drivePortConfigUpdater.Label(drivePort, data.Value<string>("newlabel"));

            // label is read from the port after the updater runs, so the answer shows the label
            // the port now holds, not necessarily the text that was sent.
            return new
            {
                @event = "driveport-label",
                id = drivePort.Id.AlternativeUid,
                label = drivePort.Label,
            };
        }
    }
}
