/*
 * Maps each load sensor mode, as decoded into DrivePortMsData.ConfigurationLoadSensorMode, to
 * display strings and a self-test flag. All three methods switch over the same three modes and
 * throw for any other value, so a new enum member must be added to every switch.
 */
using System;

namespace DrivePortNetModel
{
    public static class ConfigurationLoadSensorModeExtensions
    {

        public static string Manufacturer(this ConfigurationLoadSensorMode mode)
        {
            // The inactive and unknown modes differ here: unknown yields "UNKNOWN" as manufacturer
            // but an empty string from Model, while inactive yields an empty string from both.
            switch (mode)
            {
                case ConfigurationLoadSensorMode.FORCE_SENSOR_INACTIVE:
                    return "";
                case ConfigurationLoadSensorMode.FORCE_SENSOR_TECSIS_F53C1:
                    return "tecsis";
                case ConfigurationLoadSensorMode.FORCE_SENSOR_UNKNOWN:
                    return "UNKNOWN";
                default:
                    throw new Exception(string.Format("ConfigurationSensorMode {0} unknown for this extension", mode));
            }
        }

        public static string Model(this ConfigurationLoadSensorMode mode)
        {
            switch (mode)
            {
                case ConfigurationLoadSensorMode.FORCE_SENSOR_INACTIVE:
                    return "";
                case ConfigurationLoadSensorMode.FORCE_SENSOR_TECSIS_F53C1:
                    return "F53C1";
                case ConfigurationLoadSensorMode.FORCE_SENSOR_UNKNOWN:
                    return "";
                default:
                    throw new Exception(string.Format("ConfigurationSensorMode {0} unknown for this extension", mode));
            }
        }

        /// <summary>
        /// Only the tecsis F53C1 mode reports true; inactive and unknown both report false.
        /// </summary>
        public static bool SelftestPossible(this ConfigurationLoadSensorMode mode)
        {
            switch (mode)
            {
                case ConfigurationLoadSensorMode.FORCE_SENSOR_INACTIVE:
                    return false;
                case ConfigurationLoadSensorMode.FORCE_SENSOR_TECSIS_F53C1:
                    return true;
                case ConfigurationLoadSensorMode.FORCE_SENSOR_UNKNOWN:
                    return false;
                default:
                    throw new Exception(string.Format("ConfigurationSensorMode {0} unknown for this extension", mode));
            }
        }
    }
}
