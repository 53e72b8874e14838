/*
 * Describes a named, identified group of stored target positions, each pairing one drive port
 * identifier with a signed 32-bit target position.
 */
using System;
using System.Collections.Generic;

namespace DrivePortNetModel
{
    public class TargetPositionGroupPreset
    {
        public Guid GroupId { get; set; }
        public string Name { get; set; }
        public List<TargetPositionPreset> Targets { get; set; }
    }

    public class TargetPositionPreset
    {
        public DrivePortId DrivePortId { get; set; }
        public Int32 TargetPosition { get; set; }
    }
}
