/*
 * Serves the topic "chainLengthChange", found by the resolver from the class name. A message such
 * as {"id": drive id, "length": 1500} selects the drive and hands 1500 to the config updater's
 * ChainLength; the overrides declare master access as required and the answer as going to all
 * connections.
 */
using System.Linq;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    /// <summary>
    /// Sets the chain length one drive counts from, found by its AlternativeUid.
    /// </summary>
    public class ChainLengthChangeHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly DrivePortConfigUpdater _drivePortConfigUpdater;
        private readonly ILogger<ChainLengthChangeHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public ChainLengthChangeHandler(DrivePortService drivePortService,
            DrivePortConfigUpdater drivePortConfigUpdater,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<ChainLengthChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _drivePortConfigUpdater = drivePortConfigUpdater;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // An id that matches no drive's AlternativeUid makes First throw
            // InvalidOperationException before anything is changed.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));
            _drivePortConfigUpdater.ChainLength(drivePort, data.Value<int>("length"));
            return new { };
        }
    }
}
