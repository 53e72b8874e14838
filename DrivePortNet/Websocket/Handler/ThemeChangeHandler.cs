/*
 * Websocket event handler that stores a new application theme in the project service and echoes it
 * back. It needs no master access, and its answer is flagged to go to all.
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class ThemeChangeHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortProjectService _drivePortProjectService;

        public ThemeChangeHandler(DrivePortProjectService drivePortProjectService,
            DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<ThemeChangeHandler> logger)
            : base(drivePortMasterAccessManager, logger)
        {
            _drivePortProjectService = drivePortProjectService;
        }

        protected override bool MasterAccessRequired => false;

        protected override bool SendAnswerToAll => true;

        public override object CreateAnswer(JObject data, string sender)
        {
            var theme = data.Value<string>("theme");
            _drivePortProjectService.UpdateTheme(theme);
            // The answer wraps the same theme string under Data.Theme, so receivers get the value
            // exactly as the sender supplied it.
            return new { Data = new { Theme = theme } };
        }
    }
}
