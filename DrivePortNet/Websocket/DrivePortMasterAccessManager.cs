/*
 * Tracks which connection id holds master access and which one waits to take it over. SetMaster
 * grants access only while nobody holds it. ReleaseMaster is called by the holder, and by
 * ConnectionManager when a holder's socket is removed. It hands access to the candidate or, with
 * no candidate, clears it and turns GlobalDmxSwitch off in the shared SystemStateService.
 */
namespace DrivePortNet.Websocket
{
    using System;
    using DrivePortNetService.Services;
    using Microsoft.Extensions.Logging;
    public class DrivePortMasterAccessManager
    {
        public String MasterSession { get;private set; }
        /// <summary>
        /// Set from outside; ReleaseMaster promotes it to holder and then clears it.
        /// </summary>
        public String MasterCandidate { get; set; }

        private readonly SystemStateService _systemStateService;
        private readonly ILogger<DrivePortMasterAccessManager> _logger;

        public DrivePortMasterAccessManager(SystemStateService systemStateService, ILogger<DrivePortMasterAccessManager> logger)
        {
            _systemStateService = systemStateService;
            _logger = logger;
        }

        public void SetMaster(String masterSession)
        {
            // First holder wins; a second request is ignored, not queued.
            if (MasterSession != null)
            {
                return;
            }

            MasterSession = masterSession;
        }

        public void ReleaseMaster(String masterSession)
        {
            if (masterSession is null)
            {
                return;
            }

            // Only the current holder's id can release; any other id does nothing.
            if (!masterSession.Equals(MasterSession))
            {
                return;
            }

            if (MasterCandidate != null)
            {
                _logger.LogInformation("Switch master");
            }
            else
            {
                _logger.LogInformation("Release master");
                _systemStateService.GlobalDmxSwitch = false;
            }

            MasterSession = MasterCandidate;
            MasterCandidate = null;
        }

        /// <summary>
        /// null never counts as master, even while nobody holds access.
        /// </summary>
        public bool IsMaster(String masterSession) => masterSession != null && masterSession == MasterSession;
    }
}
