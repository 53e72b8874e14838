/*
 * Pushes single configuration values to a drive port over RDM. Each public setter compares the
 * requested value with the port's cached State (or Label) and returns early if they match.
 * Otherwise it encodes the value big-endian through ToByteArray, sends an RDM SET with the
 * matching parameter id through the hardware communicator, and throws unless the device answers
 * ACK. Only DmxAddress and Label read the device back afterwards. The other setters leave dp.State
 * unchanged after a successful SET.
 */
using DrivePortNetModel;
using SerialDmxDriver.Common.RDMDefines;
using System;
using Tools;

namespace DrivePortNetService.Services
{
    public class DrivePortConfigUpdater
    {
        private readonly HwCommunicatorService _hwCommunicatorService;
        private readonly DrivePortService _drivePortService;

        public DrivePortConfigUpdater(HwCommunicatorService hwCommunicatorService, DrivePortService drivePortService)
        {
            _hwCommunicatorService = hwCommunicatorService;
            _drivePortService = drivePortService;
        }

        /// <summary>
        /// Compares the string name of the ACK enum member with the response's ResponseType string.
        /// Any other value, including null, throws, which also skips whatever the caller would do
        /// next, such as re-reading state.
        /// </summary>
        private void CheckResult(RdmResponse response)
        {
            if (!ResponseType.RESPONSE_TYPE_ACK.ToString().Equals(response.ResponseType)) {
                throw new Exception($"RDM Response not valid: {response.ResponseType}");
            }
        }

        /// <summary>
        /// Sends a GET for the full drive-port data block with empty parameter data. It then
        /// replaces dp.State with a new DrivePortMsData parsed from the returned bytes.
        /// </summary>
        private void RequestNewState(DrivePort dp)
        {
            var response = _hwCommunicatorService.RdmGet(dp.Id, DrivePortParameterId.MS_DRIVE_PORT_DATA.ToInt(), new byte[0]);
            CheckResult(response);
            dp.State = new DrivePortMsData(response.ParameterData);
        }

        /// <summary>
        /// Encodes value most significant byte first, using 1, 2 or 4 bytes. For example, 0x1234
        /// with width 16 gives length 2 and a starting shift of 8, producing { 0x12, 0x34 }. Bits
        /// above the width are dropped: 300 (0x12C) at width 8 becomes 0x2C, and -1 at width 16
        /// becomes { 0xFF, 0xFF }. Any other width throws ArgumentException.
        /// </summary>
        private byte[] ToByteArray(int value, int bitWidth) 
        {
            switch (bitWidth) {
                case 8:
                case 16:
                case 32:
                    var length = bitWidth / 8;
                    var array = new byte[length];
                    var shift = (length - 1) * 8;
                    for (int i = 0; i < length; i++) {
                        array[i] = (byte)((value >> shift) & 0xFF);
                        shift -= 8;
                    }
                    return array;
            }
            throw new ArgumentException("Invalid bitWidth");
        }

        public void AutoMainsCorrection(DrivePort dp, bool state)
        {
            // Skipping an unchanged value avoids a bus round trip. It relies on dp.State being
            // current.
            if (dp.State.StatusAutomaticPhaseCorrection == state) {
                return;
            }
            // Flags are sent as one byte: 1 for on, 0 for off.
            var message = ToByteArray(state ? 1 : 0, 8);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_AUTO_PHASE_CORRECTION.ToInt(), message);
            CheckResult(response);
        }

        public void ChainLength(DrivePort dp, int length)
        {
            // The SET is skipped only when both the time-based and the sensor-based lengths
            // already equal the request. If either differs, the length is sent.
            if (dp.State.ChainLengthTimeBased == length && dp.State.ChainLengthSensorBased == length) {
                return;
            }
            // Sent as 16 bits, so lengths outside 0..65535 keep only their low 16 bits.
            var message = ToByteArray(length, 16);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_CHAIN_LENGTH.ToInt(), message);
            CheckResult(response);
        }

        public void ChainLengthLowerLimit(DrivePort dp, int limit)
        {
            if (dp.State.ChainLengthLowerLimit == limit) {
                return;
            }
            var message = ToByteArray(limit, 16);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_CHAIN_LENGTH_LOWER_LIMIT.ToInt(), message);
            CheckResult(response);
        }

        public void ChainLengthUpperLimit(DrivePort dp, int limit)
        {
            if (dp.State.ChainLengthUpperLimit == limit) {
                return;
            }
            var message = ToByteArray(limit, 16);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_CHAIN_LENGTH_UPPER_LIMIT.ToInt(), message);
            CheckResult(response);
        }

        public void ChainLinkLength(DrivePort dp, int length)
        {
            if (dp.State.ChainLinkLength == length) {
                return;
            }
            // Only one byte is sent, so a length of 256 arrives as 0.
            var message = ToByteArray(length, 8);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_CHAIN_LINK_LENGTH.ToInt(), message);
            CheckResult(response);
        }

        public void Dmx512GroupMovement(DrivePort dp, bool value)
        {
            // true maps to 510 and false to 0. The encoded number, not the flag, is compared with
            // the cached value.
            var d = value ? 512 - 2 : 0;
            if (dp.State.Dmx512GroupMovement == d) {
                return;
            }
            var message = ToByteArray(d, 16);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_DMX_GROUP_MOVEMENT.ToInt(), message);
            CheckResult(response);
        }

        public void Dmx512Consent(DrivePort dp, bool state)
        {
            var d = state ? 1 : 0;
            if (dp.State.Dmx512Consent == d) {
                return;
            }
            // Unlike the other on/off settings, this flag is sent as a 16-bit value, so 1 becomes
            // { 0x00, 0x01 }.
            var message = ToByteArray(d, 16);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_DMX_CONSENT.ToInt(), message);
            CheckResult(response);
        }

        public void DmxAddress(DrivePort dp, int dmxAddr)
        {
            if (dp.State.DmxStartAddress == dmxAddr) {
                return;
            }
            var message = ToByteArray(dmxAddr, 16);
            // Uses the standard RDM start-address parameter rather than a drive-port-specific one.
            var response = _hwCommunicatorService.RdmSet(dp.Id, ParameterId.DMX_START_ADDRESS.ToInt(), message);
            CheckResult(response);
            // After the ACK, the whole state block is refreshed. If this GET fails, the exception
            // is thrown even though the new address was already accepted.
            RequestNewState(dp);
        }

        public void Label(DrivePort dp, string newlabel)
        {
            if (dp.Label == newlabel) {
                return;
            }
            // The label goes out as ASCII bytes.
            var message = newlabel.AsciStringToBytes();
            var response = _hwCommunicatorService.RdmSet(dp.Id, ParameterId.DEVICE_LABEL.ToInt(), message);
            CheckResult(response);

            //retrieve new state
            response = _hwCommunicatorService.RdmGet(dp.Id, ParameterId.DEVICE_LABEL.ToInt(), new byte[0]);
            CheckResult(response);
            dp.Label = response.ParameterData.ToAsciiString();
        }

        public void LengthMonitoring(DrivePort dp, bool state)
        {
            if (dp.State.ConfigurationRangeMonitoringLength == state) {
                return;
            }
            var d = state ? 1 : 0;
            var message = ToByteArray(d, 8);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_CHAIN_LENGTH_MONITORING.ToInt(), message);
            CheckResult(response);
        }

        public void LengthSensor(DrivePort dp, bool state)
        {
            if (dp.State.LengthSensorEnabled == state) {
                return;
            }
            var d = state ? 1 : 0;
            var message = ToByteArray(d, 8);
            // Switching the sensor on or off is done through the chain-length mode parameter, with
            // 1 meaning enabled.
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_CHAIN_LENGTH_MODE.ToInt(), message);
            CheckResult(response);
        }

        public void LoadMonitoring(DrivePort dp, bool state)
        {
            if (dp.State.ConfigurationRangeMonitoringLoad == state) {
                return;
            }
            var d = state ? 1 : 0;
            var message = ToByteArray(d, 8);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_LOAD_MONITORING.ToInt(), message);
            CheckResult(response);
        }

        public void LoadSensor(DrivePort dp, ConfigurationLoadSensorMode loadSensorMode)
        {
            if (dp.State.ConfigurationLoadSensorMode == loadSensorMode) {
                return;
            }
            // The enum is converted to its integer and sent as a single byte.
            var message = ToByteArray(loadSensorMode.ToInt(), 8);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_LOAD_MODE.ToInt(), message);
            CheckResult(response);
        }

        public void MovementInvert(DrivePort dp, bool state)
        {
            if (dp.State.StatusInvertMovement == state) {
                return;
            }
            var d = state ? 1 : 0;
            var message = ToByteArray(d, 8);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_MOVEMENT_INVERT.ToInt(), message);
            CheckResult(response);
        }

        public void LoadLowerLimit(DrivePort dp, int limit)
        {
            if (dp.State.LoadLowerLimit == limit) {
                return;
            }
            var message = ToByteArray(limit, 16);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_LOAD_LOWER_LIMIT.ToInt(), message);
            CheckResult(response);
        }

        public void LoadUpperLimit(DrivePort dp, int limit)
        {
            if (dp.State.LoadUpperLimit == limit) {
                return;
            }
            var message = ToByteArray(limit, 16);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_LOAD_UPPER_LIMIT.ToInt(), message);
            CheckResult(response);
        }

        public void MotorVelocityDown(DrivePort dp, int value)
        {
            if (dp.State.MotorVelocityDown == value) {
                return;
            }
            var message = ToByteArray(value, 16);
            // Velocities are sent as 16-bit values.
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_CHAIN_VELOCITY_DOWN.ToInt(), message);
            CheckResult(response);
        }

        public void MotorVelocityUp(DrivePort dp, int value)
        {
            if (dp.State.MotorVelocityUp == value) {
                return;
            }
            var message = ToByteArray(value, 16);
            var response = _hwCommunicatorService.RdmSet(dp.Id, DrivePortParameterId.MS_CHAIN_VELOCITY_UP.ToInt(), message);
            CheckResult(response);
        }




    }
}
