/*
 * Rescans for drive ports and answers with the full port list plus the errors of unhealthy ports.
 * Discovery runs first, then each entry of DrivePortService's DrivePorts becomes one port record.
 * Each record holds ids, label, health, direction, load and chain limits, effective position and
 * motor velocities.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using DrivePortNetService.Services;

using Microsoft.Extensions.Logging;

using DrivePortNetModel;

namespace DrivePortNet.Websocket.Handler
{
    public class RdmDiscoverHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortService _drivePortService;
        private readonly ILogger<RdmDiscoverHandler> _logger;

        protected override bool MasterAccessRequired => true;
        protected override bool SendAnswerToAll => true;

        public RdmDiscoverHandler(
            DrivePortService drivePortService,
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ILogger<RdmDiscoverHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
        }

        public override object CreateAnswer(JObject data, string sender)
        {
            // Runs before the loop so the enumeration below sees the result of this scan.
            _drivePortService.DiscoverDrivePorts();

            var ports = new List<object>();
            var errors = new List<object>();
            foreach (var drivePort in _drivePortService.DrivePorts)
            {
                // AlternativeUid is sent as "id", the same key the velocity and invert handlers
                // match on. Uid and GroupId go out as strings, and position comes from the
                // service's effective-position calculation rather than straight from the port
                // state.
                ports.Add(
                    new
                    {
                        id = drivePort.Id.AlternativeUid,
                        uid = drivePort.Id.Uid.ToString(),
                        groupId = drivePort.GroupId.ToString(),
                        label = drivePort.Label,
                        isHealthy = _drivePortService.IsDrivePortHealthy(drivePort),
                        direction = drivePort.SelectedDirection.ToString(),
                        load = drivePort.State.Load,
                        loadLimitLowerLimit = drivePort.State.LoadLowerLimit,
                        loadLimitUpperLimit = drivePort.State.LoadUpperLimit,
                        position = _drivePortService.GetDrivePortEffectivePosition(drivePort),
                        chainLowerLimit = drivePort.State.ChainLengthLowerLimit,
                        chainUpperLimit = drivePort.State.ChainLengthUpperLimit,
                        motorVelocityUp = drivePort.State.MotorVelocityUp,
                        motorVelocityDown = drivePort.State.MotorVelocityDown
                    });

                // Errors are reported only for unhealthy ports; a healthy port's Errors list is
                // skipped even if it is not empty. For example, two ports where one is unhealthy
                // with three errors yield two port entries and three error entries.
                if (!_drivePortService.IsDrivePortHealthy(drivePort))
                {
                    foreach (var drivePortError in drivePort.Errors)
                    {
                        // Every reported error is marked "NEW", with title and description taken
                        // from its error type.
                        errors.Add(
                            new
                            {
                                id = drivePort.Id.AlternativeUid,
                                groupId = drivePort.GroupId.ToString(),
                                status = "NEW",
                                errorType = drivePortError.ErrorType.ToString(),
                                title = drivePortError.ErrorType.Title(),
                                description = drivePortError.ErrorType.Description(),
                                errorTime = drivePortError.ErrorTime
                            }
                            );
                    }
                }
            }

            // With no ports discovered, both lists come back empty.
            return new { ports, errors };

        }
    }
}
