/*
 * Websocket event handler that answers a client's request with the full data built by the periodic
 * data provider. Its flags mark it as not needing master access and as not sending its answer to
 * all.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class RequestFullDataHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortPeriodicDataProvider _drivePortPeriodicDataProvider;
        private readonly ILogger<RequestFullDataHandler> _logger;

        public RequestFullDataHandler(DrivePortPeriodicDataProvider drivePortPeriodicDataProvider,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<RequestFullDataHandler> logger)
            : base(drivePortMasterAccessManager, logger)
        {
            _drivePortPeriodicDataProvider = drivePortPeriodicDataProvider;
            _logger = logger;
        }

        protected override bool MasterAccessRequired => false;

        protected override bool SendAnswerToAll => false;

        public override object CreateAnswer(JObject data, string sender)
        {
            // The request payload and sender are ignored, and the answer is whatever
            // CreateFullData returns.
            return _drivePortPeriodicDataProvider.CreateFullData();
        }
    }
}
