using System;
using System.Collections.Generic;

namespace DrivePortNetModel
{
    /// <summary>
    /// Represents a DrivePort device (hoist motor controller) within the project.
    /// </summary>
    public class DrivePort
    {
        /// <summary>
        /// Gets or sets the unique identifier of the DrivePort.
        /// </summary>
        public DrivePortId Id { get; set; }

        /// <summary>
        /// Gets or sets the user-defined label of the DrivePort.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the GUID ID of the group this DrivePort belongs to.
        /// </summary>
        public Guid GroupId { get; set; }

        /// <summary>
        /// Gets or sets the UI position of the DrivePort in the application's user interface.
        /// </summary>
        public DrivePortUIPosition UIPosition { get; set; }

        /// <summary>
        /// Gets or sets the selected direction of movement for the DrivePort.
        /// </summary>
        public DrivePortDirection SelectedDirection { get; set; }

        /// <summary>
        /// Gets or sets the target position for the DrivePort in millimeters.
        /// </summary>
        public int? TargetPosition { get; set; }

        /// <summary>
        /// The date and time when the last directional transition for the target position occurred.
        /// </summary>
        public DateTime? TargetPositionLastDirectionTransitionDate;

        /// <summary>
        /// The direction of the last directional transition for the target position.
        /// </summary>
        public DrivePortDirection? TargetPositionLastDirectionTransitionDirection;

        /// <summary>
        /// Gets or sets the received status package of the DrivePort.
        /// </summary>
        public DrivePortMsData State { get; set; }
        
        /// <summary>
        /// Gets a list of errors that have occurred for the DrivePort.
        /// </summary>
        public List<DrivePortError> Errors { get; }

        /// <summary>
        /// Gets a list containing the 10 last DrivePort.Load values meassured by the driveport.
        /// It gets filled by a time based sampler in the DrivePortService.
        /// </summary>
        /// <remarks> 
        /// ATTENTION: This list will not be written to or read from the filesystem! 
        ///            For project serialization this would just take to much performance.
        ///            The limit is matching the limit used for error detection:
        ///            if the load spins 3x in a row when direction is DOWN it will be sensed as a DRIVE_DOWN_SETUP_ERROR
        ///            same for UP spins with DRIVE_UP_SETUP_ERROR
        /// </remarks>
        public List<int> LoadHistory { get; }

        /// <summary>
        /// Initializes a new instance of the DrivePort class and sets default values for properties.
        /// </summary>
        public DrivePort()
        {
            // Both lists are created here and exposed without setters, so they are never null and
            // callers change their contents instead of replacing them.
            this.Errors = new List<DrivePortError>();
            // LoadHistory starts empty; nothing in this class caps its length, so whoever fills it
            // keeps it at its limit.
            this.LoadHistory = new List<int>();
        }
    }
}
