using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace DrivePortNetModel
{
    /// <summary>
    /// Represents an error that can occur in a DrivePort.
    /// </summary>
    public class DrivePortError
    {
        /// <summary>
        /// Gets or sets the type of error.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DrivePortErrorType ErrorType { get; set; }
        /// <summary>
        /// Gets or sets the time when the error occurred.
        /// </summary>
        public DateTime ErrorTime { get; set; }
    }
}
