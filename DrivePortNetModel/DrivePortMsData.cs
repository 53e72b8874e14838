using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Tools;

namespace DrivePortNetModel
{
    /// <summary>
    /// Serialises with camelCase property names, so renaming a property changes the JSON key and
    /// saved data under the old key no longer loads into it.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class DrivePortMsData
    {
        /// <summary>
        /// Gets or sets the status of the "Go" button using the DrivePortMsData package on the DMX512 interface on the '+' connector side of the DrivePort
        /// </summary>
        /// <see cref="DrivePortNetModel.DrivePortMsDataPackageOffsets.STATUS_GO_BUTTON"/>
        public bool StatusGoButton  { get; set; }       // Byte 0, Bit 0     
        /// <summary>
        /// Gets or sets whether the status of the inverted movement, where true represents inverted movement.
        /// </summary>
        /// <see cref="DrivePortNetModel.DrivePortMsDataPackageOffsets.STATUS_INVERT_MOVEMENT"/>
        public bool StatusInvertMovement { get; set; }  // Byte 1, Bit 0     
        /// <summary>
        /// Gets or sets whether the status of automatic phase correction, where true represents enabled and false represents disabled.
        /// </summary>
        /// <see cref="DrivePortNetModel.DrivePortMsDataPackageOffsets.STATUS_AUTOMATIC_PHASE_CORRECTION"/>
        public bool StatusAutomaticPhaseCorrection { get; set; } // Byte 1, Bit 1    
        /// <summary>
        /// Gets or sets the DMX512 start channel of the DrivePort.
        /// </summary>
        /// <see cref="DrivePortNetModel.DrivePortMsDataPackageOffsets.DMX_START_ADDRESS"/>
        public int DmxStartAddress { get; set; }      // Byte 2+3, Bit 0   
        /// <summary>
        /// Gets or sets the Dmx512 address used by the group movement
        /// </summary>
        /// <see cref="DrivePortNetModel.DrivePortMsDataPackageOffsets.DMX_GROUP_MOVEMENT"/>
        public int Dmx512GroupMovement { get; set; }  // Byte 4+5, Bit 0   
        /// <summary>
        /// Gets or sets the Dmx512ConsentAddress
        /// </summary>
        /// <see cref="DrivePortNetModel.DrivePortMsDataPackageOffsets.DMX512_CONSENT"/>
        public int Dmx512Consent { get; set; }        // Byte 6+7, Bit 0   
        /// <summary>
        /// Gets or sets whether the zero crossing error occurred during the L1 phase.
        /// </summary>
        public bool L1ZcError { get; set; }             // Byte 8, Bit 2     
        /// <summary>
        /// Gets or sets the  AC mains power phase of the L1
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AcMainsPhase L1AcMainsPhase { get; set; } // Byte 8, Bit 1     
        /// <summary>
        /// Gets or sets whether the zero crossing error occurred during the L2 phase.
        /// </summary>
        public bool L2ZcError { get; set; }             // Byte 9, Bit 2     
        /// <summary>
        /// Gets or sets the  AC mains power phase of the L2
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AcMainsPhase L2AcMainsPhase { get; set; } // Byte 9, Bit 1     
        /// <summary>
        /// Gets or sets whether the zero crossing error occurred during the L3 phase.
        /// </summary>
        public bool L3ZcError { get; set; }             // Byte 10, Bit2     
        /// <summary>
        /// Gets or sets the  AC mains power phase of the L3
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AcMainsPhase L3AcMainsPhase { get; set; } // Byte 10, Bit 1     
        /// <summary>
        /// Gets or sets whether an error has been detected in the motor power unit of the DrivePort
        /// </summary>
        public bool MotorPowerUnitError { get; set; }   // Byte 11, Bit 2    
        /// <summary>
        /// Gets or sets the status of the motor's movement.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DrivePortDirection MotorMovement { get; set; }        // Byte 11, Bit 1-0  
        /// <summary>
        /// Gets or sets whether an error has been detected in the load sensor
        /// </summary>
        public bool StatusLoadSensorError { get; set; } // Byte 12, Bit 0   
        /// <summary>
        /// Gets or sets the mode of the load sensor, which can be FORCE_SENSOR_INACTIVE, FORCE_SENSOR_TECSIS_F53C1, or FORCE_SENSOR_UNKNOWN.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ConfigurationLoadSensorMode ConfigurationLoadSensorMode { get; set; } // Byte 13, Bit 1-0     
        /// <summary>
        /// Gets the weight load in kg that is currently being detected during the movement.
        /// </summary>
        public int Load { get; set; }            // Byte 14+15, Bit 0   
        /// <summary>
        /// Gets or sets whether an error occured with the length sensor of the DrivePort.
        /// </summary>
        public bool StatusLengthSensorError { get; set; } //	Byte 16, Bit 0
        /// <summary>
        /// Gets or sets whether the length sensor should be used. If set to false, the length will be determined using the chain length's retract and extend times and chain link length.
        /// </summary>
        public bool LengthSensorEnabled { get; set; }   //	Byte 17, Bit 0    			
        /// <summary>
        /// Gets the chain length in mm calculated by the time-based method. Calculate the chain length by pressing the "Adjust length" button and measuring the retract and extend times. Used when LengthSensorEnabled is False; otherwise, used sensor value is prioritized.
        /// </summary>
        public int ChainLengthTimeBased {get; set;}             //	Byte 18+19, Bit 0
        /// <summary>
        /// Gets the chain length in mm calculated by the sensor-based method. Used when LengthSensorEnabled is True; otherwise, the Time-Based value is used. 
        /// </summary>
        public int ChainLengthSensorBased { get; set;}          //	Byte 20+21, Bit 0 
        /// <summary>
        /// Gets the speed of extending the chain [mm/min]
        /// </summary>
        public int MotorVelocityDown { get; set; }              //	Byte 22+23, Bit 0	
        /// <summary>
        /// Gets the speed of retracting the chain [mm/min].
        /// </summary>
        public int MotorVelocityUp { get; set; }                //	Byte 24+25, Bit 0
        /// <summary>
        /// Gets the length of a chain link, used for the time-based chain length calculation.
        /// </summary>
        public short ChainLinkLength { get; set; }                 //	Byte 26, Bit 0 	
        /// <summary>
        /// Gets or sets the status of the length monitoring range using the corresponding enum value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public StatusRangeMonitoringLength StatusRangeMonitoringLength { get; set; } // Byte 27, Bit 6-4
        /// <summary>
        /// Gets or sets the status of the load monitoring range using the corresponding enum value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public StatusRangeMonitoringLoad StatusRangeMonitoringLoad { get; set; } //	Byte 27, Bit 1-0
        /// <summary>
        /// Gets whether the range monitoring for the load is enabled or disabled.
        /// </summary>
        public bool ConfigurationRangeMonitoringLoad { get; set; }  //	Byte 28, Bit 0   
        /// <summary>
        /// Gets whether the range monitoring for the length is enabled or disabled.
        /// </summary>
        public bool ConfigurationRangeMonitoringLength { get; set; } //	Byte 28, Bit 1
        /// <summary>
        /// Gets the lower weight load in kg of the acceptable range.
        /// </summary>
        public int LoadLowerLimit { get; set; }        //	Byte 29+30, Bit 0
        /// <summary>
        /// Gets the upper weight load in kg of the acceptable range.
        /// </summary>
        public int LoadUpperLimit { get; set; }        //	Byte 31+32, Bit 0
        /// <summary>
        /// Gets the lower chain length in mm of the acceptable range.
        /// </summary>
        public int ChainLengthLowerLimit { get; set; } //	Byte 33+34, Bit 0
        /// <summary>
        /// Gets the upper chain length in mm of the acceptable range.
        /// </summary>
        public int ChainLengthUpperLimit { get; set; } //	Byte 35+36, Bit 0
        /// <summary>
        /// Gets the remaining time in seconds to fully retract the chain when in emergency mode. 
        /// </summary>
        public short RemainingRetractTime { get; set; } // Byte 37, Bit 0

        /// <summary>
        /// One-line summary of every decoded field for logging.
        /// </summary>
        public override string ToString()
        {
            return
            $"GoButton[{StatusGoButton}] InvertMovement[{StatusInvertMovement}] AutoPhase[{StatusAutomaticPhaseCorrection}] DmxAddr[{DmxStartAddress}] Dmx512Consent[{Dmx512Consent}] " +
            $"ZCErr[L1({L1ZcError}),L2({L2ZcError}),L3({L3ZcError})] ACMainsPhase[L1({L1AcMainsPhase})L2({L2AcMainsPhase})L3({L3AcMainsPhase})] PwrUnit[{MotorPowerUnitError}] Move[{MotorMovement}] " +
            $"Load[SensErr({StatusLoadSensorError}),Mode({ConfigurationLoadSensorMode}),Load({Load}),StatusMonitoring({ConfigurationRangeMonitoringLoad}),LimitLow({LoadLowerLimit}),LimitHi({LoadUpperLimit})] " +
            $"Length(SensErr({StatusLengthSensorError}),SensEnabled({LengthSensorEnabled}),TimeBased({ChainLengthTimeBased}),SensBased({ChainLengthSensorBased}),StatusMonitoring({StatusRangeMonitoringLength})],LimitLow({ChainLengthLowerLimit}),LimitHi({ChainLengthUpperLimit})" +
            $"Velocity[Up({MotorVelocityUp}),Down({MotorVelocityDown})] ChainLinkLength[{ChainLinkLength}] RetractTime[{RemainingRetractTime}]";
        }

        /// <summary>
        /// Parameterless constructor, so the JSON deserialiser can build an instance and fill it
        /// through the setters.
        /// </summary>
        public DrivePortMsData()
        {

        }
        /// <summary>
        /// Decodes one raw status package. Each field is read through its entry in
        /// DrivePortMsDataPackageOffsets, so the byte layout lives there and not here.
        /// </summary>
        public DrivePortMsData(byte[] raw)
        {
            // The package must reach at least to the last used byte, which is checked before any
            // index is read; longer arrays are accepted and the extra bytes ignored.
            if (raw == null || raw.Length < DrivePortMsDataPackageOffsets.PackageSize)
                throw new ArgumentException(@$"DrivePortMsData raw data too short: expected at least {DrivePortMsDataPackageOffsets.PackageSize} bytes, got {(raw?.Length ?? 0)}.");

            StatusGoButton = GetBitFlag(raw, DrivePortMsDataPackageOffsets.STATUS_GO_BUTTON);
            StatusInvertMovement = GetBitFlag(raw, DrivePortMsDataPackageOffsets.STATUS_INVERT_MOVEMENT);
            StatusAutomaticPhaseCorrection = GetBitFlag(raw, DrivePortMsDataPackageOffsets.STATUS_AUTOMATIC_PHASE_CORRECTION);

            // 16-bit fields are big-endian: the byte at the offset is the high byte.
            DmxStartAddress = Get16BitValue(raw, DrivePortMsDataPackageOffsets.DMX_START_ADDRESS);
            Dmx512GroupMovement = Get16BitValue(raw, DrivePortMsDataPackageOffsets.DMX_GROUP_MOVEMENT);
            Dmx512Consent = Get16BitValue(raw, DrivePortMsDataPackageOffsets.DMX512_CONSENT);

            L1ZcError = GetBitFlag(raw, DrivePortMsDataPackageOffsets.STATUS_PHASE_L1_ZC_ERROR);
            // The 2-bit value reads bits 1 and 0 of byte 8, since Get2BitValue treats the given
            // bit as the top bit of the field.
            L1AcMainsPhase = EnumTools.EnumFromValue<AcMainsPhase>(Get2BitValue(raw, DrivePortMsDataPackageOffsets.STATUS_PHASE_L1_AC_MAINS_PHASE));

            L2ZcError = GetBitFlag(raw, DrivePortMsDataPackageOffsets.STATUS_PHASE_L2_ZC_ERROR);
            L2AcMainsPhase = EnumTools.EnumFromValue<AcMainsPhase>(Get2BitValue(raw, DrivePortMsDataPackageOffsets.STATUS_PHASE_L2_AC_MAINS_PHASE));

            L3ZcError = GetBitFlag(raw, DrivePortMsDataPackageOffsets.STATUS_PHASE_L3_ZC_ERROR);
            L3AcMainsPhase = EnumTools.EnumFromValue<AcMainsPhase>(Get2BitValue(raw, DrivePortMsDataPackageOffsets.STATUS_PHASE_L3_AC_MAINS_PHASE));

            MotorPowerUnitError = GetBitFlag(raw, DrivePortMsDataPackageOffsets.STATUS_MOTOR_POWER_UNIT_ERROR);
            // Raw 0 is HALT, 1 is UP and 2 is DOWN; the unused value 3 also falls back to HALT, so
            // a garbled value never reads as movement.
            short motorMovement = Get2BitValue(raw, DrivePortMsDataPackageOffsets.STATUS_MOTOR_MOVEMENT);
            switch (motorMovement)
            {
                case 0:
                    MotorMovement = DrivePortDirection.HALT;
                    break;
                case 1:
                    MotorMovement = DrivePortDirection.UP;
                    break;
                case 2:
                    MotorMovement = DrivePortDirection.DOWN;
                    break;
                default:
                    MotorMovement = DrivePortDirection.HALT;
                    break;
            }

            StatusLoadSensorError = GetBitFlag(raw, DrivePortMsDataPackageOffsets.STATUS_LOAD_SENSOR_ERROR);
            ConfigurationLoadSensorMode = EnumTools.EnumFromValue<ConfigurationLoadSensorMode>(Get2BitValue(raw, DrivePortMsDataPackageOffsets.CONFIGURATION_LOAD_SENSOR_MODE));
            // Load goes through Get16BitValue, which returns a signed short, so raw values of
            // 0x8000 and above arrive negative. The same applies to every 16-bit field below.
            Load = Get16BitValue(raw, DrivePortMsDataPackageOffsets.LOAD);

            StatusLengthSensorError = GetBitFlag(raw, DrivePortMsDataPackageOffsets.STATUS_LENGTH_SENSOR_ERROR);
            LengthSensorEnabled = GetBitFlag(raw, DrivePortMsDataPackageOffsets.CONFIGURATION_LENGTH_SENSOR_MODE);
            ChainLengthTimeBased = Get16BitValue(raw, DrivePortMsDataPackageOffsets.CHAIN_LENGTH_TIME_BASED);
            ChainLengthSensorBased = Get16BitValue(raw, DrivePortMsDataPackageOffsets.CHAIN_LENGTH_SENSOR_BASED);

            MotorVelocityDown = Get16BitValue(raw, DrivePortMsDataPackageOffsets.MOTOR_VELOCITY_DOWN);
            MotorVelocityUp = Get16BitValue(raw, DrivePortMsDataPackageOffsets.MOTOR_VELOCITY_UP);
            // ChainLinkLength and RemainingRetractTime are single unsigned bytes, so they range 0
            // to 255.
            ChainLinkLength = Get8BitValue(raw, DrivePortMsDataPackageOffsets.CHAIN_LINK_LENGTH);
            // Reads bits 6 to 4 of byte 27; the load status in bits 1 and 0 of the same byte is
            // read separately.
            StatusRangeMonitoringLength = EnumTools.EnumFromValue<StatusRangeMonitoringLength>(Get3BitValue(raw, DrivePortMsDataPackageOffsets.STATUS_RANGE_MONITORING_LENGTH));
            StatusRangeMonitoringLoad = EnumTools.EnumFromValue<StatusRangeMonitoringLoad>(Get2BitValue(raw, DrivePortMsDataPackageOffsets.STATUS_RANGE_MONITORING_LOAD));

            ConfigurationRangeMonitoringLength = GetBitFlag(raw, DrivePortMsDataPackageOffsets.CONFIGURATION_RANGE_MONITORING_LENGTH);
            ConfigurationRangeMonitoringLoad = GetBitFlag(raw, DrivePortMsDataPackageOffsets.CONFIGURATION_RANGE_MONITORING_LOAD);

            LoadLowerLimit = Get16BitValue(raw, DrivePortMsDataPackageOffsets.LOAD_LOWER_LIMIT);
            LoadUpperLimit = Get16BitValue(raw, DrivePortMsDataPackageOffsets.LOAD_UPPER_LIMIT);
            ChainLengthLowerLimit = Get16BitValue(raw, DrivePortMsDataPackageOffsets.CHAIN_LENGTH_LOWER_LIMIT);
            ChainLengthUpperLimit = Get16BitValue(raw, DrivePortMsDataPackageOffsets.CHAIN_LENGTH_UPPER_LIMIT);

            RemainingRetractTime = Get8BitValue(raw, DrivePortMsDataPackageOffsets.REMAINING_RETRACT_TIME);
        }

        /// <summary>
        /// Returns the single bit at BitOffset. Example: byte 0b0000_0010 with BitOffset 1 gives
        /// true.
        /// </summary>
        private static bool GetBitFlag(byte[] raw, DrivePortMsDataPackageOffsets offsets)
        {
            return ((raw[offsets.ByteOffset] >> offsets.BitOffset) & 0x01) == 1;
        }

        /// <summary>
        /// BitOffset names the top bit of the field, so the shift is one less. Example: bit offset
        /// 1 and byte 0b0000_0110 shift by 0 and mask with 0x03 to give 2.
        /// </summary>
        private static byte Get2BitValue(byte[] raw, DrivePortMsDataPackageOffsets offsets)
        {
            // An entry with BitOffset 0 would shift by -1; C# masks the shift count to 31, so such
            // an entry must not be passed here.
            return (byte)((raw[offsets.ByteOffset] >> (offsets.BitOffset - 1)) & 0x03);
        }



        /// <summary>
        /// BitOffset is again the top bit, so the shift is two less. Example: offset 6 and byte
        /// 0b0101_0000 shift by 4 and mask with 0x07 to give 5.
        /// </summary>
        private static byte Get3BitValue(byte[] raw, DrivePortMsDataPackageOffsets offsets)
        {
            return (byte)((raw[offsets.ByteOffset] >> (offsets.BitOffset - 2)) & 0x07);
        }

        private static byte Get8BitValue(byte[] rawData, DrivePortMsDataPackageOffsets offsets)
        {
            return rawData[offsets.ByteOffset];
        }

        /// <summary>
        /// Combines the high byte at ByteOffset with the low byte after it, so the package must
        /// hold ByteOffset + 1. Example: bytes 0x01 0x2C give 300.
        /// </summary>
        private static short Get16BitValue(byte[] raw, DrivePortMsDataPackageOffsets offsets)
        {
            return (short)((raw[offsets.ByteOffset] << 8) | (raw[offsets.ByteOffset + 1]));
        }

    }
}
