using System;
using System.Collections.Generic;

namespace DrivePortNetModel
{
    /// <summary>
    /// This class is used to serialize and save the current state of the DrivePort app.
    /// </summary>
    public class DrivePortProject
    {
        /// <summary>
        /// Gets or sets the unique identifier of the DrivePort project.
        /// </summary>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the name of the DrivePort project.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the creation date of the DrivePort project.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets the theme of the application. Default is 'driveport-light-theme-1'.
        /// </summary>
        public string AppTheme { get; set; } = "driveport-light-theme-1";

        /// <summary>
        /// Gets or sets the DrivePorts that are tracked by the DrivePort project.
        /// </summary>
        public IEnumerable<DrivePort> DrivePorts { get; set; }

        /// <summary>
        /// Gets or sets the Groups that are tracked by the DrivePort project.
        /// </summary>
        public IEnumerable<Group> Groups { get; set; }
        /// <summary>
        /// DrivePorts and Groups stay null until set, so code reading a project must handle a
        /// missing list.
        /// </summary>
        public DrivePortProject()
        {
            
        }
    }
}
