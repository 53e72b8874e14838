using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DrivePortNetModel
{
    /// <summary>
    /// Represents a group of DrivePort devices within the DrivePort project.
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Gets the unique identifier of the group
        /// </summary>
        public Guid Id { get; internal set; }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the maximum allowed load difference within the group.
        /// </summary>
        public int MaximumLoadDiff { get; set; }

        /// <summary>
        /// Gets or sets whether the maximum load difference monitoring within the group is enabled.
        /// </summary>
        public bool MaximumLoadDiffEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether non-simultaneous movement is enabled for the group. If enabled the first clicked movement button "passes its number". As soon as this one reaches its taget in the current state the boundary check of the overall group gets reevaluated 
        /// and the next DrivePort is allowed to move.
        /// </summary>
        public bool NonSimultaneousMovement { get; set; }

        /// <summary>
        /// Gets or sets the maximum allowed position difference within the group.
        /// </summary>
        public int MaximumPositionDiff { get; set; }

        /// <summary>
        /// Gets or sets whether the maximum position difference monitoring within the group is enabled.
        /// </summary>
        public bool MaximumPositionDiffEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether the group is disabled and it is not allowed to see if the hoist from this group is allowed to move
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// Gets or sets the color of the group.
        /// </summary>
        public string GroupColor { get; set; }

        /// <summary>
        /// Gets whether the group is healthy, meaning if there are no group errors.
        /// </summary>
        public bool GroupHealthy { get { return this.GroupErrors.Count == 0; } }

        /// <summary>
        /// Gets or sets the list of group errors occurred within the group.
        /// </summary>
        /// <remarks>It gets filled in the DrivePortService as soon a the loop in BoundaryCheckTick detects one of this errors: DIFF ERROR OR POSITION DIFF Error</remarks>
        public List<GroupError> GroupErrors { get; set; }

        /// <summary>
        /// Gets or sets the list of presets for target position movement
        /// </summary>
        public List<TargetPositionGroupPreset> TargetPositionPresets { get; set; }

        /// <summary>
        /// Initializes a new instance of the Group class.
        /// </summary>
        public Group(Guid? id = null)
        {
            // A given Guid is kept, so a group loaded from a project keeps its identity; otherwise
            // a fresh one is made.
            Id = id.HasValue ? id.Value : Guid.NewGuid();
            // New groups start disabled, with both diff checks switched on at limits of 0, so they
            // have to be configured before they are used.
            Disabled = true;
            GroupColor = "DEFAULT";
            // Default values
            MaximumLoadDiff = 0;
            MaximumPositionDiff = 0;
            NonSimultaneousMovement = false;
            MaximumLoadDiffEnabled = true;
            MaximumPositionDiffEnabled = true;
            // Both lists are created here, so GroupHealthy never meets a null list after
            // construction. The setter can still replace GroupErrors with null, and GroupHealthy
            // would then throw.
            GroupErrors = new List<GroupError>();
            TargetPositionPresets = new List<TargetPositionGroupPreset>();
        }
    }
}
