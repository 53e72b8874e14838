/*
 * Applies one target direction to every drive port in a group. It parses the direction name
 * through EnumTools and the group id as a Guid, then asks the drive port service to update each
 * port whose GroupId matches. The result is a list with one "driveport-target-direction" answer
 * per updated port, each holding that port's id and its selected direction after the update.
 */
using Tools;
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class DrivePortGroupDirectionChangeHandler : WebSocketEventHandlerBase
    {

        private readonly DrivePortService _drivePortService;
        private readonly ILogger<DrivePortGroupDirectionChangeHandler> _logger;

        protected override bool MasterAccessRequired
        {
            get { return true; }
        }

        protected override bool SendAnswerToAll
        {
            get { return true; }
        }

        public DrivePortGroupDirectionChangeHandler(DrivePortService drivePortService, DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger<DrivePortGroupDirectionChangeHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            var direction = EnumTools.EnumFromName<DrivePortDirection>(data.Value<string>("direction"));
            // The direction is converted before the group id is parsed, so a bad direction name
            // fails before the gid is checked.
            var groupId = Guid.Parse(data.Value<string>("gid"));

            var answerList = new List<object>();
            // ToList takes a snapshot of the ports that match before the loop starts, so the
            // updates run over that fixed set. A group with no ports gives an empty answer list
            // and updates nothing.
            _drivePortService.DrivePorts.Where(d => d.GroupId == groupId).ToList().ForEach(d =>
            {
                _drivePortService.UpdateDrivePortDirection(d, direction);
                answerList.Add(new
                {
                    @event = "driveport-target-direction",
                    id = d.Id.AlternativeUid,
                    targetdirection = d.SelectedDirection.ToString(),
                });
            });

            return answerList;
        }
    }
}
