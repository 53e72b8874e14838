namespace DrivePortNetModel
{
    /// <summary>
    /// Represents the position of a DrivePort device in the application's user interface.
    /// </summary>
    public class DrivePortUIPosition
    {
        /// <summary>
        /// Gets or sets the X-coordinate position of the DrivePort in the user interface.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Gets or sets the Y-coordinate position of the DrivePort in the user interface.
        /// </summary>
        public int Y { get; set; }

    }
}
