/*
 * Takes the system out of emergency mode on request. The payload and sender are not read, and the
 * answer is an empty object.
 */
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class LeaveEmergencyModeHandler : WebSocketEventHandlerBase
    {
        private readonly SystemStateService _systemStateService;
        private readonly ILogger<LeaveEmergencyModeHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public LeaveEmergencyModeHandler(SystemStateService systemStateService,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<LeaveEmergencyModeHandler> logger) : base(drivePortMasterAccessManager,
            logger)
        {
            _systemStateService = systemStateService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // No check of the current mode is made here before the call. All state change is left
            // to SystemStateService.
            _systemStateService.LeaveEmergencyMode();
            return new { };
        }
    }
}
