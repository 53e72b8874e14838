/*
 * Sets one drive port's target direction. It looks up the port by alternative uid and turns the
 * "direction" name into a DrivePortDirection through EnumTools. The drive port service then
 * applies the direction, and the answer carries the port id and its selected direction under
 * "driveport-target-direction".
 */
using System.Linq;
using Tools;
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class DrivePortDirectionChangeHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly ILogger<DrivePortDirectionChangeHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public DrivePortDirectionChangeHandler(DrivePortService drivePortService, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<DrivePortDirectionChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // The port lookup runs before the direction is converted, so an unknown id throws from
            // First before the direction name is examined.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));
            var direction = EnumTools.EnumFromName<DrivePortDirection>(data.Value<string>("direction"));

            _drivePortService.UpdateDrivePortDirection(drivePort, direction);

            // targetdirection is read back from SelectedDirection after the update instead of
            // echoing the parsed value, so it reports what the port holds once the service has
            // run.
            return new
            {
                @event = "driveport-target-direction",
                id = drivePort.Id.AlternativeUid,
                targetdirection = drivePort.SelectedDirection.ToString(),
            };
        }
    }
}
