/*
 * Stores where a drive port is drawn in the user interface. It finds the port by the alternative
 * uid in "id" and builds a DrivePortUIPosition from the integers "x" and "y". The drive port
 * service stores the position, and the answer carries only the "driveport-uiposition" event name.
 */
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class DrivePortUIPositionChangeHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly ILogger<DrivePortUIPositionChangeHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public DrivePortUIPositionChangeHandler(DrivePortService drivePortService, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<DrivePortUIPositionChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // An id that matches no drive port makes First throw InvalidOperationException before
            // the position object is built.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));
            var position = new DrivePortUIPosition()
            {
                X = data.Value<int>("x"),
                Y = data.Value<int>("y")
            };

            _drivePortService.UpdateDrivePortUIPosition(drivePort, position);

            // The new coordinates are not echoed back, only the event name.
            return new
            {
                @event = "driveport-uiposition",
            };
        }
    }
}
