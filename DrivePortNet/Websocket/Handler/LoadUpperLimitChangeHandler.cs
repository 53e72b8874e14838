/*
 * Changes the upper load limit of one drive port. The port is found by its AlternativeUid, taken
 * from the id field. The limit, read as an integer, is passed to DrivePortConfigUpdater, and the
 * reply is an empty object.
 */
using System.Linq;
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class LoadUpperLimitChangeHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly DrivePortConfigUpdater _drivePortConfigUpdater;
        private readonly ILogger<LoadUpperLimitChangeHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public LoadUpperLimitChangeHandler(DrivePortService drivePortService,
            DrivePortConfigUpdater drivePortConfigUpdater,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<LoadUpperLimitChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _drivePortConfigUpdater = drivePortConfigUpdater;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // The match is on AlternativeUid, not on a Guid. First throws if no port carries this
            // id; if several do, only the first in DrivePorts is changed.
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));
            // A limit that cannot convert to int throws here, after the port was found but before
            // any update.
            _drivePortConfigUpdater.LoadUpperLimit(drivePort, data.Value<int>("limit"));
            return new { };
        }
    }
}
