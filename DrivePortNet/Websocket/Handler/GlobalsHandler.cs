/*
 * Reports the system-wide DMX switch and changes it only under conditions. A request with
 * "global_dmx_switch" is applied only when the system state is ok or emergency mode is active, and
 * only when every group and every drive port is healthy; otherwise the sender alone gets a warning
 * hint. Every answer carries the switch's current value under the "globals" event, so a request
 * without the key, or a refused one, reports the unchanged value.
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class GlobalsHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly SystemStateService _systemStateService;
        private readonly DrivePortWsHandler _drivePortWsHandler;
        private readonly ILogger<GlobalsHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public GlobalsHandler(DrivePortService drivePortService, SystemStateService systemStateService, DrivePortWsHandler drivePortWsHandler, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<GlobalsHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _systemStateService = systemStateService;
            _drivePortWsHandler = drivePortWsHandler;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // Without the key, no check runs and the switch is left as it is.
            if (data.ContainsKey("global_dmx_switch"))
            {
                // Example: SystemState false with EmergencyModeActive true passes this gate and
                // goes on to the health check; the change is blocked here only when both are
                // false.
                if (!_systemStateService.SystemState && !_systemStateService.EmergencyModeActive)
                {
                    // Wait blocks the handler until the hint task completes, so the warning is
                    // finished before the answer is built.
                    _drivePortWsHandler.SendHint(sender, "Unresolved problems",
                        "Systemstate not ok. Can't change global DMX switch!", "warning", "").Wait();
                }
                else
                {
                    // One unhealthy group or one drive port that IsDrivePortHealthy rejects is
                    // enough to refuse the change.
                    if (_drivePortService.Groups.Any(g => !g.GroupHealthy) ||
                        _drivePortService.DrivePorts.Any(d => !_drivePortService.IsDrivePortHealthy(d)))
                    {
                        _drivePortWsHandler.SendHint(sender, "Unresolved problems",
                            "Not all connected driveports are in a healty state. Can't change global DMX switch!", "warning", "").Wait();
                    }
                    else
                    {
                        // This is the only place the switch is written; the requested value is
                        // applied even when it equals the current one.
                        _systemStateService.GlobalDmxSwitch = data.Value<bool>("global_dmx_switch");
                    }
                }
            }

            return new
            {
                @event = "globals",
                global_dmx_switch = _systemStateService.GlobalDmxSwitch,
            };
        }
    }
}
