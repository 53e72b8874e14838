/*
 * Supplies the user-facing text and the exclusion rules for each DrivePort error type. Title gives
 * a short heading and Description a longer sentence for the same error. MutallyExclusives names
 * the error types that cannot stand alongside the given one. All three methods switch over the
 * same fourteen members and throw ArgumentOutOfRangeException for any other value, so a new error
 * type needs a case in each method.
 */
using System;

namespace DrivePortNetModel
{
    public static class DrivePortErrorTypeExtensions
    {

        public static string Title(this DrivePortErrorType errorType)
        {
            switch (errorType)
            {
                case DrivePortErrorType.ERROR_NOT_RESPONDING:
                    return "Not responding";
                case DrivePortErrorType.ERROR_OVERLOAD:
                    return "Weight overload";
                case DrivePortErrorType.ERROR_UNDERLOAD:
                    return "Weight underload";
                case DrivePortErrorType.ERROR_POSITION_LOW:
                    return "Position too low";
                case DrivePortErrorType.ERROR_POSITION_HIGH:
                    return "Position too high";
                // The three phase errors share one title, so a view showing only Title cannot tell
                // which phase failed; Description names the phase.
                case DrivePortErrorType.ERROR_PHASE_L1:
                    return "Phase error";
                case DrivePortErrorType.ERROR_PHASE_L2:
                    return "Phase error";
                case DrivePortErrorType.ERROR_PHASE_L3:
                    return "Phase error";
                case DrivePortErrorType.ERROR_BREAKER_TRIP:
                    return "Breaker tripped";
                case DrivePortErrorType.ERROR_POWER_UNIT:
                    return "Power unit error";
                case DrivePortErrorType.ERROR_LOAD_SENSOR:
                    return "Load sensor error";
                case DrivePortErrorType.ERROR_LENGTH_SENSOR:
                    return "Length sensor error";
                case DrivePortErrorType.ERROR_RETRACT_EMERGENCY_MISMATCH:
                    return "Retract-Emergency missmatch";
                case DrivePortErrorType.ERROR_UNKNOWN_CODE:
                    return "Error with unknown RDM code";
                default:
                    // An unlisted value throws ArgumentOutOfRangeException carrying the offending
                    // value, rather than falling back to a generic title.
                    throw new ArgumentOutOfRangeException(nameof(errorType), errorType, null);
            }
        }

        /// <summary>
        /// Gives a longer explanation than Title for the same error; unlike Title, each phase error
        /// names its own phase here.
        /// </summary>
        public static string Description(this DrivePortErrorType errorType)
        {
            switch (errorType)
            {
                case DrivePortErrorType.ERROR_NOT_RESPONDING:
                    return "The driveport is not responding on RDM requests!";
                case DrivePortErrorType.ERROR_OVERLOAD:
                    return "Meassured load of driveport exceeded upper limit!";
                case DrivePortErrorType.ERROR_UNDERLOAD:
                    return "Meassured load of driveport fall below lower limit!";
                case DrivePortErrorType.ERROR_POSITION_LOW:
                    return "The position fall below the lower position limit!";
                case DrivePortErrorType.ERROR_POSITION_HIGH:
                    return "The position exceeded the upper position limit!";
                case DrivePortErrorType.ERROR_PHASE_L1:
                    return "Phase L1 is missing";
                case DrivePortErrorType.ERROR_PHASE_L2:
                    return "Phase L2 is missing";
                case DrivePortErrorType.ERROR_PHASE_L3:
                    return "Phase L3 is missing";
                case DrivePortErrorType.ERROR_BREAKER_TRIP:
                    return "The motor breaker tripped";
                case DrivePortErrorType.ERROR_POWER_UNIT:
                    return "There is an error with the power unit";
                case DrivePortErrorType.ERROR_LOAD_SENSOR:
                    return "There is an error with the load sensor";
                case DrivePortErrorType.ERROR_LENGTH_SENSOR:
                    return "There is an error with the length sensor";
                case DrivePortErrorType.ERROR_RETRACT_EMERGENCY_MISMATCH:
                    return "The driveport reported retract time which is invalid for current Emergency mode state";
                case DrivePortErrorType.ERROR_UNKNOWN_CODE:
                    return "The driveport reported an error with a unknown error code";
                default:
                    throw new ArgumentOutOfRangeException(nameof(errorType), errorType, null);
            }

        }

        /// <summary>
        /// Returns enum member names as strings, built with nameof, rather than enum values, so a
        /// caller must compare by name: for example, ERROR_OVERLOAD yields { "ERROR_UNDERLOAD" }.
        /// </summary>
        public static string[] MutallyExclusives(this DrivePortErrorType errorType)
        {
            // A new zero-length array is built on each call and returned for every error without
            // exclusions, so callers can iterate the result without a null check.
            string[] empty = new string[0];
            switch (errorType)
            {
                case DrivePortErrorType.ERROR_NOT_RESPONDING:
                    return empty;
                // The exclusions form symmetric pairs, overload with underload and position low
                // with position high, each listing the other, so a lookup from either side gives
                // the same pairing.
                case DrivePortErrorType.ERROR_OVERLOAD:
                    return new string[] { nameof(DrivePortErrorType.ERROR_UNDERLOAD) };
                case DrivePortErrorType.ERROR_UNDERLOAD:
                    return new string[] { nameof(DrivePortErrorType.ERROR_OVERLOAD) };
                case DrivePortErrorType.ERROR_POSITION_LOW:
                    return new string[] { nameof(DrivePortErrorType.ERROR_POSITION_HIGH) };
                case DrivePortErrorType.ERROR_POSITION_HIGH:
                    return new string[] { nameof(DrivePortErrorType.ERROR_POSITION_LOW) };
                case DrivePortErrorType.ERROR_PHASE_L1:
                    return empty;
                case DrivePortErrorType.ERROR_PHASE_L2:
                    return empty;
                case DrivePortErrorType.ERROR_PHASE_L3:
                    return empty;
                case DrivePortErrorType.ERROR_BREAKER_TRIP:
                    return empty;
                case DrivePortErrorType.ERROR_POWER_UNIT:
                    return empty;
                case DrivePortErrorType.ERROR_LOAD_SENSOR:
                    return empty;
                case DrivePortErrorType.ERROR_LENGTH_SENSOR:
                    return empty;
                case DrivePortErrorType.ERROR_RETRACT_EMERGENCY_MISMATCH:
                    return empty;
                case DrivePortErrorType.ERROR_UNKNOWN_CODE:
                    return empty;
                // A value outside the fourteen listed members, for example a number cast to the
                // enum, throws instead of returning an empty list.
                default:
                    throw new ArgumentOutOfRangeException(nameof(errorType), errorType, null);
            }
        }

    }
}
