/*
 * Keeps the in-memory registry of drive ports and groups behind one lock, fills it from hardware
 * discovery or a restored snapshot, and turns it into 512-byte DMX frames. Hardware status arrives
 * through UpdateDrivePortState, which maps status fields onto per-port errors. Reporting any new
 * port or group error sets the global DMX switch to false, and while that switch is off
 * GetDmxFrame returns an all-zero buffer. Group errors are rebuilt by UpdateGroupState after each
 * port state, direction, connection or group change. Each frame first checks DMX address overlaps,
 * then writes a fragment for each healthy port in a healthy group; in TARGET mode the port's
 * direction comes from its distance to the target, with a debounce on direction changes. Every
 * public method takes the same monitor lock, which is re-entrant, so the methods can call one
 * another while holding it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DrivePortNetModel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SerialDmxDriver.Common;
using RDMDefines = SerialDmxDriver.Common.RDMDefines;
using Tools;

namespace DrivePortNetService.Services
{
    public class DrivePortService
    {
        /// <summary>
        /// Cap on LoadHistory entries per port; UpdateDrivePortState drops the oldest samples past
        /// it, so with 200 the 201st sample pushes out the first.
        /// </summary>
        private int _loadHistoryMaxLength = 200;
        private readonly IConfiguration _configuration;
        private readonly SystemStateService _systemStateService;
        private readonly HwCommunicatorService _hwCommunicatorService;
        private readonly ILogger<DrivePortService> _logger;
        private readonly object _serviceLock = new object();
        /// <summary>
        /// Largest allowed gap between a port's RemainingRetractTime and the system's
        /// EmergencyModeSecondsLeft before a resync is sent; a port reporting 10 while 7 are left
        /// gives 3 &gt; 2, so a resync follows.
        /// </summary>
        private int _maximumEmergencyRetractResyncDiff = 2;
        /// <summary>
        /// A target counts as reached when the distance is strictly below this, so a distance of 6
        /// halts and a distance of 7 still moves.
        /// </summary>
        private int _targetPositionTolerance = 7;

        /// <summary>
        /// After a recorded direction transition in TARGET mode, any different direction computed
        /// within this many milliseconds is replaced by HALT.
        /// </summary>
        private int
            _targetPositionTransitionDebounceLimitMs = 5000;

        /// <summary>
        /// Returns a copied list taken under the lock, so callers can enumerate while Discover or
        /// Restore change the list; the DrivePort objects inside are the same shared instances.
        /// </summary>
        public IEnumerable<DrivePort> DrivePorts
        {
            get
            {
                lock (_serviceLock)
                {
                    return _drivePorts.ToList().AsReadOnly();
                }
            }
        }

        public IEnumerable<Group> Groups
        {
            get
            {
                lock (_serviceLock)
                {
                    return _groups.ToList().AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Set only by GetDmxFrame, and only while the global DMX switch is on; msSinceLastFrame
        /// stays null until the second such frame.
        /// </summary>
        private DateTime? lastDmxFrame;
        private double? msSinceLastFrame;

        private List<DrivePort> _drivePorts = new List<DrivePort>();
        /// <summary>
        /// Always holds the Guid.Empty "G:NONE" group: the constructor adds it, Restore inserts it
        /// when missing, and DeleteGroup refuses to remove it. GetDmxFrame looks up each port's
        /// group with First, so every GroupId used by a port must have an entry here.
        /// </summary>
        private List<Group> _groups;

        /// <summary>
        /// Cursor for NextDrivePort; -1 makes the first call return index 0. Discover and Restore
        /// don't reset it; NextDrivePort wraps it once it reaches Count.
        /// </summary>
        private int _drivePortsIteratorPointer = -1;

        public DrivePortService(IConfiguration configuration, SystemStateService systemStateService,
            HwCommunicatorService hwCommunicatorService, ILogger<DrivePortService> logger)
        {
            _configuration = configuration;
            _systemStateService = systemStateService;
            _hwCommunicatorService = hwCommunicatorService;
            _logger = logger;

            _groups = new List<Group>()
            {
                new Group(Guid.Empty)
                {
                    Name = "G:NONE"
                }
            };
        }

        /// <summary>
        /// Rebuilds the port list from scratch. Groups are kept, but every discovered port starts
        /// in the none group with HALT selected, and stale group errors are cleared because no port
        /// belongs to any group yet.
        /// </summary>
        public void DiscoverDrivePorts()
        {
            lock (_serviceLock)
            {
                _drivePorts.Clear();

                _groups.ForEach(g => { g.GroupErrors.Clear(); });

                _hwCommunicatorService
                    .DiscoverDrivePorts()
                    .Where(dpid => !_drivePorts.Any(dp => dp.Id.EqualHw(dpid)))
                    .ToList()
                    .ForEach(newid =>
                    {
                        // Each discovered id costs two RDM GETs: the device label, decoded as
                        // ASCII, and the drive port data block.
                        var labelData =
                            _hwCommunicatorService.RdmGet(newid, RDMDefines.ParameterId.DEVICE_LABEL.ToInt(), null);
                        var dpLabel = labelData.ParameterData.ToAsciiString();

                        var stateData =
                            _hwCommunicatorService.RdmGet(newid, DrivePortParameterId.MS_DRIVE_PORT_DATA.ToInt(), null);
                        // The parsed block supplies the DmxStartAddress that the frame methods use
                        // to place this port's bytes.
                        var state = new DrivePortMsData(stateData.ParameterData);

                        _drivePorts.Add(new DrivePort
                        {
                            Id = newid,
                            Label = dpLabel,
                            GroupId = Guid.Empty,
                            SelectedDirection = DrivePortDirection.HALT,
                            State = state
                        });
                    });
            }
        }

        /// <summary>
        /// Round-robin over the port list that marks the start of each pass. With 3 ports and the
        /// cursor at 2, the next call moves it to 3, wraps to 0, and returns the first port with
        /// isFirst true. With no ports it returns null and isFirst true.
        /// </summary>
        public DrivePort NextDrivePort(out bool isFirst)
        {
            lock (_serviceLock)
            {
                if (_drivePorts.Count == 0)
                {
                    isFirst = true;
                    return null;
                }

                _drivePortsIteratorPointer++;
                if (_drivePortsIteratorPointer >= _drivePorts.Count)
                {
                    _drivePortsIteratorPointer = 0;
                }

                isFirst = _drivePortsIteratorPointer == 0;

                return _drivePorts[_drivePortsIteratorPointer];
            }
        }

        /// <summary>
        /// Matching is on the exact text of Guid.ToString(), which is lowercase with hyphens, so a
        /// differently formatted but equal id returns false before Guid.Parse is reached.
        /// </summary>
        public bool DeleteGroup(string gid)
        {
            lock (_serviceLock)
            {
                if (gid == Guid.Empty.ToString())
                {
                    throw new ArgumentException("The generic none group can't be deleted!");
                }

                if (_groups.All(g => g.Id.ToString() != gid))
                {
                    return false;
                }

                // Members go back to the none group before their group is removed; no group state
                // is recomputed here.
                _drivePorts
                    .Where(d => d.GroupId == Guid.Parse(gid))
                    .ToList()
                    .ForEach(d => { d.GroupId = Guid.Empty; });

                _groups.Remove(_groups.First(g => g.Id == Guid.Parse(gid)));

                return true;
            }
        }

        /// <summary>
        /// The name comes from the current count, so after a deletion a new name can equal an
        /// existing one: with none, Group:2 and Group:3, deleting Group:2 leaves a count of 2, and
        /// the next group is again "Group:3".
        /// </summary>
        public Group AddGroup()
        {
            lock (_serviceLock)
            {
                var groupId = Guid.NewGuid();

                var newGroup = new Group(groupId)
                {
                    Name = $"Group:{_groups.Count + 1}",
                    Disabled = false
                };

                _groups.Add(newGroup);

                return newGroup;
            }
        }

        /// <summary>
        /// Replaces both lists with copies of the given sequences, keeping port errors and group
        /// errors exactly as supplied; the none group is put at index 0 only when the snapshot
        /// lacks it.
        /// </summary>
        public void Restore(IEnumerable<DrivePort> drivePorts, IEnumerable<Group> groups)
        {
            lock (_serviceLock)
            {
                List<DrivePort> drivePortsList = new List<DrivePort>(drivePorts);
                List<Group> groupsList = new List<Group>(groups);

                if (!groupsList.Any(g => g.Id == Guid.Empty))
                {
                    groupsList.Insert(0, new Group(Guid.Empty)
                    {
                        Name = "G:NONE"
                    });
                }

                _drivePorts = drivePortsList;
                _groups = groupsList;
            }
        }

        public string SerializeStateToJson(JsonSerializer serializer, DrivePortProject project)
        {
            lock (_serviceLock)
            {
                // AsReadOnly wraps the live lists rather than copying them, so the project keeps
                // reflecting later changes; serializing under the lock keeps the lists stable
                // during the write.
                project.DrivePorts = _drivePorts.AsReadOnly();
                project.Groups = _groups.AsReadOnly();

                StringBuilder stateJson = new StringBuilder();
                using (StringWriter sw = new StringWriter(stateJson))
                using (JsonTextWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Serialize(writer, project);

                    return stateJson.ToString();
                }
            }
        }

        /// <summary>
        /// Writes one port's bytes into the shared buffer. A healthy port in TARGET mode gets a
        /// computed direction, a healthy port in any other mode gets its selected direction, and an
        /// unhealthy port gets HALT.
        /// </summary>
        public void GetDrivePortDmxFragment(DrivePort drivePort, ref byte[] dmxBuffer)
        {
            lock (_serviceLock)
            {
                byte[] dmxFragment;

                if (IsDrivePortHealthy(drivePort))
                {
                    if (drivePort.SelectedDirection == DrivePortDirection.TARGET)
                    {
                        if (!drivePort.TargetPosition.HasValue)
                        {
                            dmxFragment = DrivePortDirection.HALT.DmxFragment();
                        }
                        else
                        {
                            // With target 500: an effective position of 480 gives distance 20, so
                            // UP; 495 gives 5, below the tolerance, so HALT; 510 gives -10, so
                            // DOWN.
                            int effectivePosition = GetDrivePortEffectivePosition(drivePort);
                            int targetPosition = drivePort.TargetPosition.Value;
                            int distance = targetPosition - effectivePosition;
                            bool targetPositionReached = Math.Abs(distance) < _targetPositionTolerance;

                            DrivePortDirection ndir = targetPositionReached
                                ? DrivePortDirection.HALT
                                : distance > 0
                                    ? DrivePortDirection.UP
                                    : DrivePortDirection.DOWN;

                            // Debounce logic
                            if (drivePort.TargetPositionLastDirectionTransitionDate.HasValue && 
                                drivePort.TargetPositionLastDirectionTransitionDirection.HasValue)
                            {
                                // The cached direction changes only when a different direction is
                                // accepted. Cached UP at t0: at t0+2s a computed DOWN becomes HALT
                                // and UP stays cached; at t0+6s DOWN is accepted and cached with
                                // the new time. A later UP then waits a further 5000 ms.
                                if (drivePort.TargetPositionLastDirectionTransitionDirection == ndir)
                                {
                                    // the new direction is equal to the current direction, no debounce logic required
                                }
                                else
                                {
                                    // The window is measured from the last accepted transition,
                                    // because rejected directions never update the cached date.
                                    if ((DateTime.Now - drivePort.TargetPositionLastDirectionTransitionDate.Value).TotalMilliseconds < _targetPositionTransitionDebounceLimitMs)
                                    {
                                        // Override the new direction with stop
                                        ndir = DrivePortDirection.HALT;
                                    }
                                    else
                                    {
                                        // value changed to from two different values, and the debounce time is not active any more.
                                        drivePort.TargetPositionLastDirectionTransitionDate = DateTime.Now;
                                        drivePort.TargetPositionLastDirectionTransitionDirection = ndir;
                                    }
                                }
                            }
                            else
                            {
                                // no cache data, persist current state and transition time
                                drivePort.TargetPositionLastDirectionTransitionDate = DateTime.Now;
                                drivePort.TargetPositionLastDirectionTransitionDirection = ndir;
                            }

                            dmxFragment = ndir.DmxFragment();
                        }
                    }
                    else
                    {
                        // HALT, UP and DOWN pass straight through, with no debounce.
                        dmxFragment = drivePort.SelectedDirection.DmxFragment();
                    }
                }
                else
                {
                    dmxFragment = DrivePortDirection.HALT.DmxFragment();
                }

                // DMX addresses are 1-based and the buffer is 0-based, so address 1 lands at index
                // 0. An address of 0, or one whose fragment would run past 512 bytes, makes
                // Array.Copy throw.
                System.Array.Copy(dmxFragment, 0, dmxBuffer, drivePort.State.DmxStartAddress - 1, dmxFragment.Length);
            }
        }

        /// <summary>
        /// The collision check runs first, so overlapping addresses throw before any frame is
        /// built. With the global switch off, the method returns 512 zero bytes and leaves the
        /// frame timing untouched.
        /// </summary>
        public byte[] GetDmxFrame()
        {
            lock (_serviceLock)
            {
                FindDmxCollisions();

                byte[] dmxBuffer = new byte[512];

                if (!_systemStateService.GlobalDmxSwitch)
                {
                    return dmxBuffer;
                }

                DateTime now = DateTime.Now;
                if (this.lastDmxFrame.HasValue)
                {
                    this.msSinceLastFrame = (now - this.lastDmxFrame.Value).TotalMilliseconds;
                }
                this.lastDmxFrame = now;

                // Ports are handled per group; First throws if a port's GroupId has no entry in
                // _groups.
                _drivePorts.GroupBy(dp => dp.GroupId)
                    .ToList()
                    .ForEach(g =>
                    {
                        // When GroupHealthy is false, the whole group is skipped, so its ports'
                        // slots stay zero rather than carrying a HALT fragment.
                        if (!_groups.First(gid => gid.Id == g.Key).GroupHealthy)
                        {
                            return; // skips as effect of "continue" statment
                        }

                        foreach (DrivePort drivePort in g)
                        {
                            // Unhealthy ports are skipped here, so their slots also stay zero; the
                            // HALT branch inside GetDrivePortDmxFragment is reached only by direct
                            // callers.
                            if (IsDrivePortHealthy(drivePort))
                            {
                                GetDrivePortDmxFragment(drivePort, ref dmxBuffer);
                            }
                        }
                    });

                return dmxBuffer;
            }
        }

        /// <summary>
        /// Uses the sensor-based chain length when the length sensor is enabled and the time-based
        /// one otherwise. Both the target distance and the group position spread depend on this
        /// choice.
        /// </summary>
        public int GetDrivePortEffectivePosition(DrivePort drivePort)
        {
            lock (_serviceLock)
            {
                if (drivePort.State.LengthSensorEnabled)
                {
                    return drivePort.State.ChainLengthSensorBased;
                }
                else
                {
                    return drivePort.State.ChainLengthTimeBased;
                }
            }
        }

        /// <summary>
        /// A port counts as healthy only with an empty error list, so ERROR_NOT_RESPONDING alone
        /// also makes it unhealthy.
        /// </summary>
        public bool IsDrivePortHealthy(DrivePort drivePort)
        {
            lock (_serviceLock)
            {
                return drivePort.Errors.Count == 0;
            }
        }

        /// <summary>
        /// Looks only at ERROR_NOT_RESPONDING, so a port with other errors is connected but
        /// unhealthy.
        /// </summary>
        public bool IsDrivePortConnected(DrivePort drivePort)
        {
            lock (_serviceLock)
            {
                return !drivePort.Errors.Any(dpe => dpe.ErrorType.Equals(DrivePortErrorType.ERROR_NOT_RESPONDING));
            }
        }

        public void SetDrivePortConnectionState(DrivePort drivePort, bool isConnected)
        {
            lock (_serviceLock)
            {
                // Returning early avoids a repeated report, which would turn the global switch off
                // again, and a needless group recompute.
                if (IsDrivePortConnected(drivePort) == isConnected)
                {
                    return; // status galready in the desired state, no need to continue
                }
                
                if (isConnected)
                {
                    ResolveDrivePortError(drivePort, DrivePortErrorType.ERROR_NOT_RESPONDING);
                }
                else
                {
                    ReportDrivePortError(drivePort, DrivePortErrorType.ERROR_NOT_RESPONDING);
                }

                UpdateGroupState(drivePort.GroupId);
            }
        }

        /// <summary>
        /// Selecting TARGET, even again, clears the debounce cache, so the next frame records its
        /// direction at once instead of being held at HALT. The group is recomputed because mixed
        /// directions are a group error.
        /// </summary>
        public void UpdateDrivePortDirection(DrivePort drivePort, DrivePortDirection newDirection)
        {
            lock (_serviceLock)
            {
                drivePort.SelectedDirection = newDirection;
                if (newDirection == DrivePortDirection.TARGET)
                {
                    // fresh start required
                    drivePort.TargetPositionLastDirectionTransitionDirection = null;
                    drivePort.TargetPositionLastDirectionTransitionDate = null;
                }

                UpdateGroupState(drivePort.GroupId);
            }
        }
        
        /// <summary>
        /// Clears the debounce cache so a new target isn't blocked by a transition made toward the
        /// old one; group state is not recomputed here.
        /// </summary>
        public void UpdateDrivePortTargetposition(DrivePort drivePort, int targetPosition)
        {
            lock (_serviceLock)
            {
                // fresh start required
                drivePort.TargetPositionLastDirectionTransitionDirection = null;
                drivePort.TargetPositionLastDirectionTransitionDate = null;
                drivePort.TargetPosition = targetPosition;
            }
        }

        public void UpdateDrivePortLabel(DrivePort drivePort, string newLabel)
        {
            lock (_serviceLock)
            {
                drivePort.Label = newLabel;
            }
        }

        /// <summary>
        /// Both groups are recomputed: the old one loses a member and the new one gains one. An
        /// unknown id is stored as given, and UpdateGroupState only logs a warning for it.
        /// </summary>
        public void UpdateDrivePortGroup(DrivePort drivePort, Guid newGroupId)
        {
            lock (_serviceLock)
            {
                Guid previousGroup = drivePort.GroupId;
                drivePort.GroupId = newGroupId;

                UpdateGroupState(previousGroup);
                UpdateGroupState(newGroupId);
            }
        }

        public void UpdateDrivePortState(DrivePort drivePort, DrivePortMsData newState)
        {
            lock (_serviceLock)
            {
                drivePort.State = newState;

                // A fresh state report means the port answered, so any ERROR_NOT_RESPONDING is
                // cleared.
                bool dpConnected = IsDrivePortConnected(drivePort);
                if (!dpConnected)
                {
                    ResolveDrivePortError(drivePort, DrivePortErrorType.ERROR_NOT_RESPONDING);
                }

                drivePort.LoadHistory.Add(drivePort.State.Load);
                while (drivePort.LoadHistory.Count > _loadHistoryMaxLength)
                {
                    drivePort.LoadHistory.RemoveAt(0);
                }

                // Runs while the port still has retract time left or emergency mode is active. A
                // port reporting 10 with 7 seconds left exceeds the gap of 2, so MS_RETRACT is set
                // to 7.
                if (drivePort.State.RemainingRetractTime > 0 || _systemStateService.EmergencyModeActive)
                {
                    if (Math.Abs(drivePort.State.RemainingRetractTime - _systemStateService.EmergencyModeSecondsLeft) > _maximumEmergencyRetractResyncDiff)
                    {
                        // request resync
                        byte resyncValue = (byte)_systemStateService.EmergencyModeSecondsLeft;
                        _logger.LogWarning($"Retract time <=> emergency mode time require resync. Set retract time to {resyncValue}");
                        var resyncResponse = _hwCommunicatorService.RdmSet(drivePort.Id, DrivePortParameterId.MS_RETRACT.ToInt(), new byte[] { resyncValue });

                        // A failed resync is only logged; the port's errors and the global switch
                        // are left as they are.
                        if (resyncResponse.ResponseType != "RESPONSE_TYPE_ACK")
                        {
                            _logger.LogError("Unable to set net retract time!");
                        }
                    }
                }

                // A hardware-limit status or an unknown value throws, which ends the update after
                // State and LoadHistory have already changed and before any later error mapping or
                // group recompute.
                switch (drivePort.State.StatusRangeMonitoringLength)
                {
                    case StatusRangeMonitoringLength.OK:
                        ResolveDrivePortError(drivePort, DrivePortErrorType.ERROR_POSITION_HIGH);
                        ResolveDrivePortError(drivePort, DrivePortErrorType.ERROR_POSITION_LOW);
                        break;
                    case StatusRangeMonitoringLength.EXCEEDED_UPPER_SOFTWARE_LIMIT:
                        ReportDrivePortError(drivePort, DrivePortErrorType.ERROR_POSITION_HIGH);
                        break;
                    case StatusRangeMonitoringLength.EXCEEDED_LOWER_SOFTWARE_LIMIT:
                        ReportDrivePortError(drivePort, DrivePortErrorType.ERROR_POSITION_LOW);
                        break;
                    case StatusRangeMonitoringLength.RESERVE_EXCEEDED_LOWER_HARDWARE_LIMIT:
                        throw new ArgumentOutOfRangeException();
                    case StatusRangeMonitoringLength.RESERVE_EXCEEDED_UPPER_HARDWARE_LIMIT:
                        throw new ArgumentOutOfRangeException();
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Compares underlying enum values: only modes above FORCE_SENSOR_INACTIVE turn on
                // load-range checking.
                if (drivePort.State.ConfigurationLoadSensorMode > ConfigurationLoadSensorMode.FORCE_SENSOR_INACTIVE)
                {
                    switch (drivePort.State.StatusRangeMonitoringLoad)
                    {
                        case StatusRangeMonitoringLoad.OK:
                            ResolveDrivePortError(drivePort, DrivePortErrorType.ERROR_OVERLOAD);
                            ResolveDrivePortError(drivePort, DrivePortErrorType.ERROR_UNDERLOAD);
                            break;
                        case StatusRangeMonitoringLoad.EXCEEDED_UPPER_LIMIT:
                            ReportDrivePortError(drivePort, DrivePortErrorType.ERROR_OVERLOAD);
                            break;
                        case StatusRangeMonitoringLoad.EXCEEDED_LOWER_LIMIT:
                            ReportDrivePortError(drivePort, DrivePortErrorType.ERROR_UNDERLOAD);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    // With load checking off, both load errors are cleared, so a stale overload or
                    // underload can't keep the port unhealthy.
                    ResolveDrivePortError(drivePort, DrivePortErrorType.ERROR_OVERLOAD);
                    ResolveDrivePortError(drivePort, DrivePortErrorType.ERROR_UNDERLOAD);
                }

                // Each flag maps directly onto one error type: true reports it and false clears
                // it.
                HandleDrivePortErrorState(drivePort, drivePort.State.L1ZcError, DrivePortErrorType.ERROR_PHASE_L1);
                HandleDrivePortErrorState(drivePort, drivePort.State.L2ZcError, DrivePortErrorType.ERROR_PHASE_L2);
                HandleDrivePortErrorState(drivePort, drivePort.State.L3ZcError, DrivePortErrorType.ERROR_PHASE_L3);
                HandleDrivePortErrorState(drivePort, drivePort.State.MotorPowerUnitError,
                    DrivePortErrorType.ERROR_POWER_UNIT);
                HandleDrivePortErrorState(drivePort, drivePort.State.StatusLoadSensorError,
                    DrivePortErrorType.ERROR_LOAD_SENSOR);
                HandleDrivePortErrorState(drivePort, drivePort.State.StatusLengthSensorError,
                    DrivePortErrorType.ERROR_LENGTH_SENSOR);
                // The group is recomputed last, so it sees every error this update added or
                // removed.
                UpdateGroupState(drivePort.GroupId);
            }
        }

        public void UpdateDrivePortUIPosition(DrivePort dp, DrivePortUIPosition newPosition)
        {
            lock (_serviceLock)
            {
                dp.UIPosition = newPosition;
            }
        }

        /// <summary>
        /// Rebuilds a group's error list from its current members. It checks for unhealthy members,
        /// mixed directions or motor movement, and load or position spread beyond the group's
        /// limits.
        /// </summary>
        public void UpdateGroupState(Guid groupId)
        {
            lock (_serviceLock)
            {
                var g = _groups.FirstOrDefault(g => g.Id == groupId);

                if (g == null)
                {
                    _logger.LogWarning($"UpdateGroupState: group {groupId} not found in registry, skipping");
                    return;
                }
                
                List<DrivePort> dps = _drivePorts.Where(d => d.GroupId == groupId).ToList();

                List<GroupError> errors = null;

                // IsDrivePortHealthy takes the lock again; monitor re-entrancy lets this nested
                // call proceed.
                if (dps.Any(d => !IsDrivePortHealthy(d)))
                {
                    ReportGroupError(ref errors, GroupError.GROUP_MEMBER_UNHEALTHY);
                }

                // Runs only while NonSimultaneousMovement is false. One member on UP and another
                // on HALT gives 2 distinct directions, which reports NON_SIMULTANEOUS_MOVEMENT.
                if (!g.NonSimultaneousMovement)
                {
                    int dpDirectionCount = dps
                        .Select(d => d.SelectedDirection)
                        .Distinct()
                        .Count();

                    if (dpDirectionCount > 1)
                    {
                        ReportGroupError(ref errors, GroupError.NON_SIMULTANEOUS_MOVEMENT);
                    }

                    // When every member selects TARGET, the check on actual MotorMovement is
                    // skipped; an empty group also passes All and skips it.
                    bool groupConfiguredForTargetPosition = dps.All(d => d.SelectedDirection == DrivePortDirection.TARGET);
                    if (!groupConfiguredForTargetPosition)
                    {
                        dpDirectionCount = dps
                            .Select(d => d.State.MotorMovement)
                            .Distinct()
                            .Count();
                    
                        if (dpDirectionCount > 1)
                        {
                            ReportGroupError(ref errors, GroupError.NON_SIMULTANEOUS_MOVEMENT);
                        }
                    }
                }

                if (g.MaximumLoadDiffEnabled)
                {
                    List<int> dpLoads = dps
                        .Select(d => d.State.Load)
                        .ToList();

                    // Largest pairwise gap between member loads: 100, 130 and 115 give 30. A group
                    // with fewer than two members gives 0 and never trips the limit.
                    int maxDif = MaxDiff(dpLoads);

                    if (maxDif > g.MaximumLoadDiff)
                    {
                        ReportGroupError(ref errors, GroupError.MAX_LOAD_DIFF_EXCEEDED);
                    }
                }

                if (g.MaximumPositionDiffEnabled)
                {
                    List<int> dpPositions = dps
                        .Select(GetDrivePortEffectivePosition)
                        .ToList();

                    int maxDif = MaxDiff(dpPositions);

                    if (maxDif > g.MaximumPositionDiff)
                    {
                        ReportGroupError(ref errors, GroupError.MAX_POS_DIFF_EXCEEDED);
                    }
                }

                // A null list means nothing was reported; in that case the existing list is
                // cleared in place instead of being replaced.
                if (errors != null)
                {
                    g.GroupErrors = errors;
                }
                else
                {
                    g.GroupErrors.Clear();
                }

            }
        }

        /// <summary>
        /// Maps a boolean fault flag to either reporting or clearing one error type.
        /// </summary>
        private void HandleDrivePortErrorState(DrivePort drivePort, bool isFaulty, DrivePortErrorType errorType)
        {
            if (isFaulty)
            {
                ReportDrivePortError(drivePort, errorType);
            }
            else
            {
                ResolveDrivePortError(drivePort, errorType);
            }
        }

        /// <summary>
        /// A repeated report of the same type returns at once, without a new timestamp and without
        /// touching the global switch. Only a newly added error turns the switch off.
        /// </summary>
        private void ReportDrivePortError(DrivePort drivePort, DrivePortErrorType type, string details = null)
        {
            if (drivePort.Errors.Any(e => e.ErrorType == type))
            {
                return;
            }

            // Force resolution of mutually exclusive errors
            foreach (var mutallyExclusive in type.MutallyExclusives())
            {
                // Error type names come back as strings, are converted to the enum, and are
                // cleared before the new error is added, so those types never sit alongside it.
                ResolveDrivePortError(drivePort, EnumTools.EnumFromName<DrivePortErrorType>(mutallyExclusive));
            }

            drivePort.Errors.Add(new DrivePortError
            {
                ErrorType = type,
                ErrorTime = DateTime.Now
            });

            _systemStateService.GlobalDmxSwitch = false;
        }

        /// <summary>
        /// Removes every entry of the type and does nothing when none exist; clearing an error
        /// never turns the global switch back on.
        /// </summary>
        private void ResolveDrivePortError(DrivePort drivePort, DrivePortErrorType type)
        {
            drivePort.Errors.RemoveAll(e => e.ErrorType == type);
        }

        /// <summary>
        /// The list is created on the first error, so a null list tells UpdateGroupState that
        /// nothing was found. Duplicates are ignored, and each newly added error turns the global
        /// switch off.
        /// </summary>
        private void ReportGroupError(ref List<GroupError> list, GroupError error)
        {
            if (list == null)
            {
                list = new List<GroupError>();
            }

            if (list.Contains(error))
            {
                return;
            }

            list.Add(error);

            _systemStateService.GlobalDmxSwitch = false;
        }

        /// <summary>
        /// Claims two slots per port in a scratch buffer, and the second claimant of a slot throws.
        /// A port at 10 takes indexes 9 and 10; a port at 11 then hits index 10 and throws, naming
        /// address 11. An address of 0, or of 512 or more, throws an index error instead.
        /// </summary>
        private void FindDmxCollisions()
        {
            byte[] dmxBuffer = new byte[512];

            foreach (DrivePort drivePort in _drivePorts)
            {
                int dmxAddress = drivePort.State.DmxStartAddress;

                int dmxSize = 2;

                for (int i = 0; i < dmxSize; i++)
                {
                    int ndmxAddress = dmxAddress + i - 1;

                    byte value = dmxBuffer[ndmxAddress];
                    if (value != 0)
                    {
                        throw new Exception(
                            $"DMX address collision detected at address {dmxAddress + i} for driveport {drivePort.Id.Uid}");
                    }

                    dmxBuffer[ndmxAddress] = 1;
                }
            }
        }

        private int MaxDiff(IReadOnlyList<int> list)
        {
            if (list.Count < 2)
                return 0;

            return FullCompare(list, (r, a, b) => r.HasValue ? Math.Max(r.Value, Math.Abs(a - b)) : Math.Abs(a - b));
        }

        /// <summary>
        /// Smallest pairwise gap: 100, 130 and 115 give 15. Lists with fewer than two items give 0.
        /// </summary>
        private int MinDiff(IReadOnlyList<int> list)
        {
            if (list.Count < 2)
                return 0;

            return FullCompare(list, (r, a, b) => r.HasValue ? Math.Min(r.Value, Math.Abs(a - b)) : Math.Abs(a - b));
        }

        /// <summary>
        /// Folds the comparer over each unordered pair exactly once, which is n(n-1)/2 calls.
        /// result.Value throws when no pair exists, which is why both callers return 0 for lists
        /// shorter than two.
        /// </summary>
        private static int FullCompare(IReadOnlyList<int> list,
            Func<int?, int, int, int> comparer)
        {
            int? result = null;

            for (int i = 0; i < list.Count - 1; i++)
            {
                for (int j = i + 1; j < list.Count; j++)
                {
                    result = comparer(result, list[i], list[j]);
                }
            }

            return result.Value;
        }
    }
}
