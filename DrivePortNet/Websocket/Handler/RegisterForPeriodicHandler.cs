/*
 * Websocket event handler that adds the sending client to the periodic data provider's
 * subscribers. Its two overridden flags mark it as not requiring master access and as not sending
 * its answer to all.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class RegisterForPeriodicHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortPeriodicDataProvider _drivePortPeriodicDataProvider;
        private readonly ILogger<RegisterForPeriodicHandler> _logger;

        public RegisterForPeriodicHandler(DrivePortPeriodicDataProvider drivePortPeriodicDataProvider,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<RegisterForPeriodicHandler> logger)
            : base(drivePortMasterAccessManager, logger)
        {
            _drivePortPeriodicDataProvider = drivePortPeriodicDataProvider;
            _logger = logger;
        }

        protected override bool MasterAccessRequired => false;

        protected override bool SendAnswerToAll => false;

        public override object CreateAnswer(JObject data, string sender)
        {
            // The sender string is the only value passed on, so the provider identifies the
            // subscriber by it.
            _drivePortPeriodicDataProvider.Subscribe(sender);
            // An empty object is returned because the subscription is the whole effect, and the
            // answer carries no data.
            return new { };
        }
    }
}
