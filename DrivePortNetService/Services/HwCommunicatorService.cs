/*
 * Wraps a single DMX widget so that initialization, DMX output, RDM discovery and RDM get and set
 * requests all pass through one lock and never interleave on the device. Devices are identified by
 * DrivePortId values, which are turned into RDM UIDs for each request. Widget replies are copied
 * into RdmResponse objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrivePortNetModel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SerialDmxDriver.API;
using SerialDmxDriver.Common.RDM;
using SerialDmxDriver.Common.RDMDefines;
using Tools;

namespace DrivePortNetService.Services
{
    public class HwCommunicatorService
    {
        private readonly IDmxWidget _widget;
        private readonly IConfiguration _configuration;
        private readonly ILogger<HwCommunicatorService> _logger;
        /// <summary>
        /// Guards every use of _widget, and each method holds it for the whole widget call.
        /// </summary>
        private readonly object _widgetLock = new object();

        public HwCommunicatorService(IDmxWidget widget, IConfiguration configuration,
            ILogger<HwCommunicatorService> logger)
        {
            _widget = widget;
            _configuration = configuration;
            _logger = logger;
        }

        public void Init()
        {
            lock (_widgetLock)
            {
                // The timeout and discovery settings are read from configuration on every Init, so
                // a reconnection after an error picks up the current values. A missing key yields
                // 0.
                _widget.Init(_configuration.GetValue<int>("SerialPortReadTimeout"),
                             _configuration.GetValue<int>("SerialPortSleepAfterSendDmx"));
                _widget.ConfigureRdmDiscovery(_configuration.GetValue<int>("RdmDiscoverMuteRetries"),
                                              _configuration.GetValue<int>("RdmDiscoverBranchAttempts"));
            }
        }

        public void Shutdown()
        {
            lock (_widgetLock)
            {
                _widget.Shutdown();
            }
        }

        public void SendDmx(byte[] dmxFrame)
        {
            lock (_widgetLock)
            {
                _widget.DmxOut(dmxFrame);
            }
        }

        public byte[] ReadDmx()
        {
            lock (_widgetLock)
            {
                throw new NotImplementedException("DMX in not supported yet!");
            }
        }

        public List<DrivePortId> DiscoverDrivePorts()
        {
            lock (_widgetLock)
            {
                List<RdmUid> result = _widget.RdmDiscoverFull();
                _logger.LogInformation($"RDM discovery found {result.Count} devices.");
                // The LINQ query runs inside the lock because ToList forces it before the lock is
                // released. Every discovered device receives a model-description GET, since that
                // request is made before the EstaId test. Only devices whose EstaId is 1697 and
                // whose description is exactly "DrivePort" are kept.
                return result
                 .Where(rdmUid =>
                 {
                     var answer = _widget.RdmGet(rdmUid, 0, ParameterId.DEVICE_MODEL_DESCRIPTION.ToInt(), null);
                     return rdmUid.EstaId == 1697L &&
                            answer.ParameterData.ToAsciiString() == "DrivePort";
                 })
                 .Select(rdmUid =>
                    {
                        // A new Guid is created on each discovery, so the same physical device
                        // gets a different Id every time discovery runs.
                        return new DrivePortId(Guid.NewGuid(), rdmUid.ToString(), rdmUid.ToAlternativeString(),
                                               rdmUid.DeviceId, rdmUid.EstaId);
                    })
                 .ToList();
            }
        }

        public RdmResponse RdmSet(DrivePortId id, int parameterId, byte[] data)
        {
            lock (_widgetLock)
            {
                // A device without both a DeviceId and an EstaId cannot be addressed over RDM, so
                // the request is refused before the widget is touched.
                if (!id.HasPhysicalAddress || !id.DeviceId.HasValue || !id.EstaId.HasValue)
                {
                    throw new Exception("Cannot communicate, no physical address given!");
                }

                var answer = _widget.RdmSet(new RdmUid(id.DeviceId.Value, id.EstaId.Value), 0, parameterId, data);
                // The enum-valued fields of the widget reply are turned into strings, and the
                // remaining fields are copied over unchanged.
                return new RdmResponse(answer.ResponseType.ToString(), answer.MessageCount, answer.SubDevice,
                                       answer.CommandClass.ToString(), answer.ParameterId.ToString(), answer.ParameterIdValue,
                                       answer.ParameterData);
            }
        }

        public RdmResponse RdmGet(DrivePortId id, int parameterId, byte[]? data)
        {
            lock (_widgetLock)
            {
                if (!id.HasPhysicalAddress || !id.DeviceId.HasValue || !id.EstaId.HasValue)
                {
                    throw new Exception("Cannot communicate, no physical address given!");
                }

                var answer = _widget.RdmGet(new RdmUid(id.DeviceId.Value, id.EstaId.Value), 0, parameterId, data);
                return new RdmResponse(answer.ResponseType.ToString(), answer.MessageCount, answer.SubDevice,
                                       answer.CommandClass.ToString(), answer.ParameterId.ToString(), answer.ParameterIdValue,
                                       answer.ParameterData);
            }
        }
    }
}
