/*
 * Websocket event handler that puts the system into emergency mode when the client-supplied pin
 * equals the configured EmergencyModePin value. Its overridden flags mark it as requiring master
 * access and as sending its answer to all. A wrong pin leaves the system state unchanged and sends
 * a warning hint back to the sender only.
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class RequestEmergencyModeHandler : WebSocketEventHandlerBase
    {
        private readonly SystemStateService _systemStateService;
        private readonly DrivePortWsHandler _drivePortWsHandler;
        private readonly IConfiguration _configuration;
        private readonly ILogger<RequestEmergencyModeHandler> _logger;

        public RequestEmergencyModeHandler(SystemStateService systemStateService,
            DrivePortWsHandler drivePortWsHandler, IConfiguration configuration,
            DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<RequestEmergencyModeHandler> logger)
            : base(drivePortMasterAccessManager, logger)
        {
            _systemStateService = systemStateService;
            _drivePortWsHandler = drivePortWsHandler;
            _configuration = configuration;
            _logger = logger;
        }

        protected override bool MasterAccessRequired => true;

        protected override bool SendAnswerToAll => true;

        public override object CreateAnswer(JObject data, string sender)
        {
            var pin = data.Value<string>("pin");

            // Plain string equality, with the configuration value read on every call rather than
            // stored in the constructor.
            if (pin == _configuration.GetValue<string>("EmergencyModePin"))
            {
                _systemStateService.EnterEmergencyMode();
            }
            else
            {
                // Wait blocks until the hint has been sent, so the answer is returned only after
                // the sender has been warned.
                _drivePortWsHandler.SendHint(sender, "Wrong pin",
                    "The used pin is not valid for enabling the emergency mode!", "warning", "").Wait();
            }

            // Both outcomes return the same empty answer.
            return new { };
        }
    }
}
