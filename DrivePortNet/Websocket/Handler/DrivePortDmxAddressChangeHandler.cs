/*
 * Changes a drive port's DMX address. The port is found by the alternative uid in "id", and the
 * integer "dmxAddr" goes to the config updater. The answer reports the port id and the DMX start
 * address now held in the port's state, under "driveport-dmx-change-address".
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class DrivePortDmxAddressChangeHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly DrivePortConfigUpdater _drivePortConfigUpdater;
        private readonly ILogger<DrivePortDmxAddressChangeHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public DrivePortDmxAddressChangeHandler(DrivePortService drivePortService, DrivePortConfigUpdater drivePortConfigUpdater, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<DrivePortDmxAddressChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _drivePortConfigUpdater = drivePortConfigUpdater;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // First throws InvalidOperationException for an id that matches no drive port, which
            // ends the request with no change made.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));

            _drivePortConfigUpdater.DmxAddress(drivePort, data.Value<int>("dmxAddr"));

            // dmxAddr is taken from State.DmxStartAddress after the updater call, not from the
            // request, so the answer shows the address the port holds rather than the number sent.
            return new
            {
                @event = "driveport-dmx-change-address",
                id = drivePort.Id.AlternativeUid,
                dmxAddr = drivePort.State.DmxStartAddress
            };
        }
    }
}
