/*
 * Runs the hardware loop that keeps the DMX widget open, polls one device over RDM on each pass
 * and sends the current DMX frame. The state lives on SystemStateService rather than in this
 * class, so other code can read it, and each pass of the loop reads that state and acts on it. An
 * exception in any state shuts the widget down and moves to ERROR_WIDGET_CONNECTION. From there,
 * initialization is retried about once a second until it succeeds. The finally block shuts the
 * widget down whenever ExecuteAsync ends, whether through cancellation or an unknown state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DrivePortNetModel;
using DrivePortNetService.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SerialDmxDriver.Common.Exceptions;
using Tools;

namespace DrivePortNetService.BackgroundServices
{
    /// <summary>
    /// State machine over the widget: UNINITIALIZED and ERROR_WIDGET_CONNECTION try to open the
    /// hardware, STARTED polls one device and sends one DMX frame per pass.
    /// </summary>
    public class HwCommunicationWorker : BackgroundService
    {
        private readonly ILogger<HwCommunicationWorker> _logger;
        private readonly DrivePortService _drivePortService;
        private readonly HwCommunicatorService _hwComm;
        private readonly SystemStateService _systemStateService;
        private readonly IConfiguration _configuration;

        public HwCommunicationWorker(DrivePortService drivePortService, HwCommunicatorService hwComm,
            SystemStateService systemStateService, IConfiguration configuration,
            ILogger<HwCommunicationWorker> logger)
        {
            _drivePortService = drivePortService;
            _hwComm = hwComm;
            _systemStateService = systemStateService;
            _configuration = configuration;
            _logger = logger;
            // This is set here so that the first pass of ExecuteAsync begins with initialization,
            // whatever state the shared service held before.
            _systemStateService.HwCommunicationWorkerState = HwCommunicationWorkerState.UNINITIALIZED;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Starting DrivePortNet worker");
            // The callback only logs. The loop itself stops through the token check or through a
            // cancelled delay.
            stoppingToken.Register(() =>
            {
                _logger.LogInformation("HW communication worker received stop signal.");
            });
            try
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    switch (_systemStateService.HwCommunicationWorkerState)
                    {
                        case HwCommunicationWorkerState.UNINITIALIZED:
                            try
                            {
                                _logger.LogInformation($"State is: {_systemStateService.HwCommunicationWorkerState} - initializing");
                                Initialize();
                                _systemStateService.HwCommunicationWorkerState = HwCommunicationWorkerState.STARTED;
                                // This delay is inside the try, so a cancellation here is caught
                                // by the generic catch below and logged as an initialization
                                // failure. The loop then exits on its token check.
                                await Task.Delay(1000, stoppingToken);
                            }
                            catch (Exception e)
                            {
                                _logger.LogError("Unable to initialize: " + e.Message);
                                Shutdown();
                                _systemStateService.HwCommunicationWorkerState = HwCommunicationWorkerState.ERROR_WIDGET_CONNECTION;
                            }

                            break;
                        case HwCommunicationWorkerState.STARTED:
                            try
                            {
                                // DoWork has no delay of its own, so in this state the passes run
                                // back to back, paced only by the RDM and DMX calls.
                                DoWork(stoppingToken);
                            }
                            catch (Exception e)
                            {
                                _logger.LogError("Error while in normal state: " + e.Message);
                                // Any failure in normal operation drops to ERROR_WIDGET_CONNECTION,
                                // which re-initializes the hardware on the next pass.
                                Shutdown();
                                _systemStateService.HwCommunicationWorkerState = HwCommunicationWorkerState.ERROR_WIDGET_CONNECTION;
                            }
                            break;
                        case HwCommunicationWorkerState.ERROR_WIDGET_CONNECTION:
                            try
                            {
                                _logger.LogInformation($"State is: {_systemStateService.HwCommunicationWorkerState} - initializing");
                                // Unlike the UNINITIALIZED case, there is no delay after a
                                // successful recovery.
                                Initialize();
                                _systemStateService.HwCommunicationWorkerState = HwCommunicationWorkerState.STARTED;
                            }
                            catch (Exception e)
                            {
                                _logger.LogError("Unable to initialize: " + e.Message);
                                Shutdown();
                                // This delay sits in the catch block, so a cancellation here
                                // escapes to the OperationCanceledException handler instead of
                                // being counted as another failure.
                                await Task.Delay(1000, stoppingToken);
                            }
                            break;
                        default:
                            // This is thrown outside every per-state catch, so it ends the worker,
                            // and the finally block still shuts the widget down.
                            throw new Exception($"Unknown worker state: {_systemStateService.HwCommunicationWorkerState}");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation("HW Communication worker cancelled because not shutting down gracefully.");
            }
            finally
            {
                Shutdown();
                _logger.LogInformation("HW Communication worker stopped.");
            }
        }

        private void Initialize()
        {
            _hwComm.Init();
        }

        private void Shutdown()
        {
            _hwComm.Shutdown();
        }

        private void DoWork(CancellationToken stoppingToken)
        {
            // Devices are polled round-robin, one per pass; the first-device flag is not used here.
            var controlledDrivePort = _drivePortService.NextDrivePort(out bool isFirstDrivePort);
            try
            {
                // A null device skips the poll, but the DMX frame below is still sent, so output
                // goes on even when there is no device to query.
                if (controlledDrivePort != null)
                {
                    // The parameter data of the reply is parsed into DrivePortMsData and passed to
                    // DrivePortService, which updates that device's state.
                    var rdmAnswer = _hwComm.RdmGet(controlledDrivePort.Id, (int) DrivePortParameterId.MS_DRIVE_PORT_DATA, null);
                    var data = new DrivePortMsData(rdmAnswer.ParameterData);
                    _drivePortService.UpdateDrivePortState(controlledDrivePort, data);
                }
            }
            catch (RdmTimeoutException)
            {
                // A timeout only marks this device as disconnected. It is not rethrown, so the
                // worker stays in STARTED and the frame is still sent. Other exceptions escape to
                // ExecuteAsync and force a reconnect.
                _drivePortService.SetDrivePortConnectionState(controlledDrivePort, false);
            }

            _hwComm.SendDmx(_drivePortService.GetDmxFrame());
        }
    }
}
