/*
 * Pushes a full state snapshot once a second through DrivePortWsHandler to every subscribed
 * connection id. Subscribe adds an id and starts the timer, and Unsubscribe removes one and stops
 * the timer when the list is empty. Each tick builds the snapshot from SystemStateService and
 * DrivePortService, then sends it to the clients one by one while holding a lock. CreateFullData
 * is public, so one client can also be sent the same snapshot on demand.
 */
namespace DrivePortNet.Websocket
{
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using System.Timers;
    using DrivePortNetModel;
    using DrivePortNetService.Services;
    using Newtonsoft.Json;
    public class DrivePortPeriodicDataProvider
    {
        private readonly DrivePortWsHandler _drivePortWsHandler;
        private readonly SystemStateService _systemStateService;
        private readonly DrivePortService _drivePortService;

        /// <summary>
        /// A plain list: an id subscribed twice appears twice and gets each tick twice.
        /// </summary>
        private readonly List<String> _periodicDataClients;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so ticks can overlap when
        /// sending takes longer than the interval.
        /// </summary>
        private readonly Timer _periodicDataTimer;
        private readonly object _sendLock = new object();

        public DrivePortPeriodicDataProvider(DrivePortWsHandler drivePortWsHandler, SystemStateService systemStateService, DrivePortService drivePortService)
        {
            _drivePortWsHandler = drivePortWsHandler;
            _systemStateService = systemStateService;
            _drivePortService = drivePortService;

            _periodicDataClients = new List<string>();
            // 1000 ms with AutoReset gives one tick per second until Stop; it starts disabled and
            // runs only while there are subscribers.
            _periodicDataTimer = new Timer
            {
                Interval = 1000,
                AutoReset = true,
                Enabled = false
            };

            _periodicDataTimer.Elapsed += (object sender, ElapsedEventArgs args) => { SendPeriodicData(); };
        }

        private void SendPeriodicData()
        {
            // Built before the lock check, so even a skipped tick reads the services once.
            var data = CreateFullData();

            // Sends to one client at a time and blocks on each, so a tick lasts as long as all
            // sends together. A tick that comes while the one before still sends is skipped.
            if (!System.Threading.Monitor.TryEnter(_sendLock))
            {
                return;
            }
            try
            {
                // Wait blocks the timer thread until each send completes. If a send faults, Wait
                // throws out of ForEach and later clients miss that tick; finally still releases
                // the lock.
                _periodicDataClients.ForEach(pdc => _drivePortWsHandler.SendMessageAsync(pdc, data).Wait());
            }
            finally
            {
                System.Threading.Monitor.Exit(_sendLock);
            }
        }

        /// <summary>
        /// The full snapshot of system state, drive ports and groups, as the periodic push and a
        /// requestFullData answer send it.
        /// </summary>
        public object CreateFullData()
        {
            // Anonymous objects, so these property names become the JSON field names as written
            // when Newtonsoft serializes them. increaseSystemTime and dmxBuffer are sent as fixed
            // values, true and an empty array. drivePorts is keyed by AlternativeUid and groups by
            // the Id text, and ToDictionary throws ArgumentException if two entries share a key.
            // uiPosition x and y are null when a port has no UIPosition. Group errors go out as
            // the code's name plus its description.
            return new
            {
                systemState = new
                {
                    systemState = _systemStateService.SystemState,
                    increaseSystemTime = true,
                    dmxBuffer = new byte[0],
                    globalDmxSwitch = _systemStateService.GlobalDmxSwitch,
                    emergencyModeActive = _systemStateService.EmergencyModeActive,
                    emergencyModeSecondsLeft = _systemStateService.EmergencyModeSecondsLeft,
                },
                drivePorts = _drivePortService.DrivePorts.ToDictionary(d => d.Id.AlternativeUid, d => new
                {
                    alternativeUid = d.Id.AlternativeUid,
                    uid = d.Id.Uid,
                    dmxStartAddress = d.State.DmxStartAddress,
                    label = d.Label,
                    uiPosition = new
                    {
                        x = d.UIPosition?.X,
                        y = d.UIPosition?.Y
                    },
                    groupName = d.GroupId.ToString(),
                    driveState = d.State,
                    healthState = _drivePortService.IsDrivePortHealthy(d),
                    currentPosition = _drivePortService.GetDrivePortEffectivePosition(d),
                    selectedDirection = d.SelectedDirection.ToString(),
                    targetPosition = d.TargetPosition,
                    drivePortErrors = d.Errors
                }),
                groups = _drivePortService.Groups.ToDictionary(g => g.Id.ToString(), g => new
                {
                    groupId = g.Id.ToString(),
                    groupName = g.Name,
                    maximumLoadDiff = g.MaximumLoadDiff,
                    nonSimultaneousMovement = g.NonSimultaneousMovement,
                    maximumPositionDiff = g.MaximumPositionDiff,
                    groupDisabled = g.Disabled,
                    groupErrors = g.GroupErrors.Select(ge => new { errorCode = ge.ToString(), errorDescription = ge.GetDescription() }),
                    targetPositionPresets = g.TargetPositionPresets.Select(tpp => new { groupId = tpp.GroupId.ToString(), name = tpp.Name, targets = tpp.Targets.Select(t => new { drivePortAlternativeUid = t.DrivePortId.AlternativeUid, targetPosition = t.TargetPosition }) }),
                    groupColor = g.GroupColor,
                    maximumLoadDiffEnabled = g.MaximumLoadDiffEnabled,
                    maximumPositionDiffEnabled = g.MaximumPositionDiffEnabled
                })
            };
        }


        public void Subscribe(String id)
        {
            _periodicDataClients.Add(id);

            // The first subscriber starts the timer; later ones join the running one.
            if (!_periodicDataTimer.Enabled)
            {
                _periodicDataTimer.Start();
            }
        }

        public void Unsubscribe(String id)
        {
            // First throws InvalidOperationException for an id that was never subscribed; with
            // duplicates only one copy is removed.
            _periodicDataClients.Remove(_periodicDataClients.First(pdc => pdc == id));

            // The timer stops at zero subscribers and is started again by the next Subscribe.
            if (_periodicDataClients.Count == 0)
            {
                _periodicDataTimer.Stop();
            }
        }
    }
}
