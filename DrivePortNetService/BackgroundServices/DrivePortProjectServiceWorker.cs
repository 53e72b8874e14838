/*
 * Restores the last saved project when this worker is constructed, then saves a snapshot of the
 * current project once a minute until the host stops. The restore runs synchronously in the
 * constructor, so it finishes before ExecuteAsync starts its save loop.
 */
using DrivePortNetService.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DrivePortNetService.BackgroundServices
{
    public class DrivePortProjectServiceWorker : BackgroundService
    {
        private readonly DrivePortProjectService _drivePortProjectService;
        private readonly ILogger<DrivePortProjectServiceWorker> _logger;

        public DrivePortProjectServiceWorker(DrivePortProjectService drivePortProjectService,
            ILogger<DrivePortProjectServiceWorker> logger)
        {
            _drivePortProjectService = drivePortProjectService;
            _logger = logger;
            _logger.LogInformation("Will try to load previous project");
            // There are three outcomes. A failure with an error message is logged as an error, and
            // a failure without one is logged as information. A success is logged as information
            // whatever error holds.
            var loadSuccessful = _drivePortProjectService.TryRestoreProjectSnapshot(out var error);
            if (!loadSuccessful && error != null)
            {
                _logger.LogError("No previous project loaded. Error was: " + error);
            }
            else if (!loadSuccessful)
            {
                _logger.LogInformation("No previous project loaded");
            }
            else
            {
                _logger.LogInformation("Previous project loaded.");
            }
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken);
                // The token is checked again after the delay so that no snapshot is written once
                // stopping is requested. A cancellation during the delay itself makes Task.Delay
                // throw, which ends the loop that way.
                if (!stoppingToken.IsCancellationRequested)
                {
                    _logger.LogInformation("Auto saving current project");
                    _drivePortProjectService.CreateProjectSnapshot();
                }
            }
        }
    }
}
