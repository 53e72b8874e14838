/*
 * Moves a drive port into a group. It finds the port by the alternative uid in "id" and parses
 * "gid" as a Guid. The drive port service makes the change, and the answer reports the port id and
 * its group id under "driveport-group".
 */
using System;
using System.Linq;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class DrivePortGroupChangeHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly ILogger<DrivePortGroupChangeHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public DrivePortGroupChangeHandler(DrivePortService drivePortService, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<DrivePortGroupChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            var drivePort = _drivePortService.DrivePorts.First(d => d.Id.AlternativeUid == data.Value<string>("id"));
            // Guid.Parse throws on a missing or malformed gid; this runs after the port lookup, so
            // both steps must succeed before the service is touched.
            var gid = Guid.Parse(data.Value<string>("gid"));

            _drivePortService.UpdateDrivePortGroup(drivePort, gid);

            // gid is read back from the port's GroupId after the update, formatted by
            // Guid.ToString.
            return new
            {
                @event = "driveport-group",
                id = drivePort.Id.AlternativeUid,
                gid = drivePort.GroupId.ToString(),
            };
        }
    }
}
