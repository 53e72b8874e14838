/*
 * Holds shared runtime flags, including the hardware worker's state, and runs an emergency-mode
 * countdown on a one-second timer.
 */
using System;
using DrivePortNetModel;
using Microsoft.Extensions.Configuration;
using Timer = System.Timers.Timer;

namespace DrivePortNetService.Services
{
    public class SystemStateService
    {
        private readonly IConfiguration _configuration;
        private Timer _emergencyTimer;
        private int _emergencySecondsLeft;
        private readonly object _emergencyLock = new object();

        public bool GlobalDmxSwitch { get; set; }

        public HwCommunicationWorkerState HwCommunicationWorkerState { get; set; }

        public bool EmergencyModeActive => _emergencySecondsLeft > 0;
        public int EmergencyModeSecondsLeft => _emergencySecondsLeft;
        /// <summary>
        /// This is true only while the hardware worker is in STARTED, so the error and
        /// uninitialized states both report false.
        /// </summary>
        public bool SystemState => HwCommunicationWorkerState.Equals(HwCommunicationWorkerState.STARTED);

        public SystemStateService(IConfiguration configuration)
        {
            _configuration = configuration;
            _emergencyTimer = new Timer
            {
                Interval = 1000.0, AutoReset = true, Enabled = false
            };
            // Elapsed is raised on a thread-pool thread, which is why the lock is taken. For
            // example, after EnterEmergencyMode the count goes 120, 119 and so on down to 0 over
            // 120 ticks, and at 0 EmergencyModeActive turns false. The next tick finds 0 and stops
            // the timer.
            _emergencyTimer.Elapsed += (sender, args) =>
            {
                lock (_emergencyLock)
                {
                    if (_emergencySecondsLeft > 0)
                    {
                        _emergencySecondsLeft--;
                    }
                    else
                    {
                        _emergencyTimer.Stop();
                    }
                }
            };
        }

        public void EnterEmergencyMode()
        {
            lock (_emergencyLock)
            {
                // Calling this again while the mode is active restarts the countdown at 120 rather
                // than adding to it.
                _emergencySecondsLeft = 120;
                _emergencyTimer.Start();
            }
        }

        public void LeaveEmergencyMode()
        {
            lock (_emergencyLock)
            {
                _emergencyTimer.Stop();
                _emergencySecondsLeft = 0;
            }
        }
    }
}
