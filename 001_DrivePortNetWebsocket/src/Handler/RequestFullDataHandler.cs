using Microsoft.Extensions.Logging;

namespace DrivePortNet.Websocket.Handler
{
    public class RequestFullDataHandler : WebSocketEventHandlerBase
    {
        private readonly ILogger<RequestFullDataHandler> _logger;

        public RequestFullDataHandler(DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<RequestFullDataHandler> logger)
            : base(drivePortMasterAccessManager, logger)
        {
            _logger = logger;
        }

        protected override bool MasterAccessRequired => false;

        protected override bool SendAnswerToAll => false;
    }
}
