using System;

namespace DrivePortNetModel
{
    /// <summary>
    /// Represents a unique identifier for a DrivePort device within the project.
    /// </summary>
    public class DrivePortId
    {
        /// <summary>
        /// Gets or sets the unique identifier of the DrivePort.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the physical unique identifier (UID) of the DrivePort.
        /// </summary>
        /// <remarks>
        /// It is set by calling the AssignPhysicalAddress() method.
        /// Note that after a software restart, the UID will not be assigned until a DRIVE_SCAN_NODES command is executed,
        /// allowing the DrivePort to be addressable. If the DrivePort does not respond to the scan, you can manually
        /// assign the UID using the AssignPhysicalAddress() method with the UID displayed on the physical DrivePort
        /// for manual assignment from the user.
        /// </remarks>
        public string Uid { get; set; }

        /// <summary>
        /// Gets or sets the alternative physical unique identifier (Alternative UID) of the DrivePort.
        /// </summary>
        public string AlternativeUid { get; set; }

        /// <summary>
        /// Gets or sets the RDM device identifier of the DrivePort.
        /// </summary>
        /// <remarks>It is set by calling the AssignPhysicalAddress() method.</remarks>
        public long? DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the ESTA device identifier of the DrivePort's controller.
        /// </summary>
        /// <remarks>
        /// It is set by calling the AssignPhysicalAddress() method.
        /// Should be equal to "9PlusData.ManufacturerDeviceId" from the Data tab of the RDM listing
        /// </remarks>
        public long? EstaId { get; set; }

        /// <summary>
        /// Gets whether the driveport has an corresponding driveport device representation on the physical drivepoert master.
        /// </summary>
        public bool HasPhysicalAddress
        {
            // A physical address counts as assigned only when both ids are set; Uid is ignored,
            // since it always holds a placeholder or real value.
            get { return DeviceId != null && EstaId != null; }
        }

        /// <summary>
        /// Initializes a new instance of the DrivePortId class with default values
        /// (new Id, Uid, AlternativeUid, null DeviceId and EstaId).
        /// </summary>
        public DrivePortId() : this(Guid.NewGuid(), "", "", null, null) { }

        /// <summary>
        /// Initializes a new instance of the DrivePortId class with specified values
        /// </summary>
        /// <param name="id">The unique identifier of the DrivePort.</param>
        /// <param name="uid">The physical unique identifier (UID) of the DrivePort.</param>
        /// <param name="deviceId">The RDM device identifier of the DrivePort</param>
        /// <param name="estaId">The ESTA device identifier of the DrivePort's controller.</param>
        public DrivePortId(Guid id, string uid = "", string alternativeUid = "", long? deviceId = null, long? estaId = null)
        {
            Id = id;
            // An empty or null uid becomes a placeholder built from the Guid, so Uid is never null
            // or empty after construction. The Uid placeholder uses a colon and the AlternativeUid
            // placeholder a dash, so the two never look alike.
            Uid = string.IsNullOrEmpty(uid) ? $"UNKNOWN:{id.ToString()}" : uid;
            AlternativeUid = string.IsNullOrEmpty(alternativeUid) ? $"UNKNOWN-{id.ToString()}" : alternativeUid;
            DeviceId = deviceId;
            EstaId = estaId;
        }

        /// <summary>
        /// Assigns the physical unique identifier (UID), RDM device identifier, and ESTA device identifier
        /// to the DrivePortId object.
        /// By default, overwriting the current physical address is not allowed. 
        /// Setting the optional parameter allowOverwrite to 'true' allows you to replace the physical address.
        /// </summary>
        /// <param name="uid">The physical unique identifier (UID) to assign.</param>
        /// <param name="deviceId">The RDM device identifier to assign.</param>
        /// <param name="estaId">The ESTA device identifier to assign.</param>
        public void AssignPhysicalAddress(string uid, string alternativeUid, long deviceId, long estaId, bool allowOverwrite = false)
        {
            // Without allowOverwrite, a second assignment throws once both DeviceId and EstaId are
            // set. A port with only one of them set can still be overwritten.
            if (!allowOverwrite && HasPhysicalAddress)
                throw new ArgumentException("Overwriting not allowed but physical address already assigned!");
            // The uids are stored as given; unlike the constructor, no placeholder replaces an
            // empty or null value here.
            Uid = uid;
            AlternativeUid = alternativeUid;
            DeviceId = deviceId;
            EstaId = estaId;
        }

        /// <summary>
        /// Drops the physical address of the DrivePortId by dissassociating the physical Uids and the masters corresponding RDM device.
        /// </summary>
        public void DropPhysicalAddress() 
        {
            // Restores the same placeholders the constructor uses, so a dropped id equals a
            // freshly built one with the same Guid.
            Uid = $"UNKNOWN:{Id.ToString()}";
            AlternativeUid = $"UNKNOWN-{Id.ToString()}";
            DeviceId = null;
            EstaId = null;
        }

        public override bool Equals(object obj)
        {
            // Check for null and compare the run-time types.
            if (obj == null)
                return false;

            if (obj == this)
                return true;

            // An exact type match is required, so a subclass instance never equals a DrivePortId.
            if (obj.GetType() != typeof(DrivePortId))
                return false;

            DrivePortId other = (DrivePortId)obj;
            // All five fields must match. Uid.Equals would throw if Uid were null on this
            // instance, which the constructor and DropPhysicalAddress prevent.
            if (Id.Equals(other.Id) && Uid.Equals(other.Uid) && AlternativeUid.Equals(other.AlternativeUid))
                if (DeviceId.Equals(other.DeviceId) && EstaId.Equals(other.EstaId))
                    return true;

            return false;
        }

        /// <summary>
        /// Compares only the hardware ids and ignores the Guid and both uids. Two ports with no
        /// physical address both hold nulls and therefore compare equal here. Throws if other is
        /// null.
        /// </summary>
        public bool EqualHw(DrivePortId other)
        {
            if (DeviceId.Equals(other.DeviceId) && EstaId.Equals(other.EstaId))
                return true;

            return false;
        }

        // as Equals(object obj) is implemented, GetHashCode() must also get implemented
        public override int GetHashCode()
        {
            // Hashes the same five fields Equals compares, so equal ids hash alike. Mutating any
            // of them changes the hash while the object sits in a set or dictionary key.
            return HashCode.Combine(Id, Uid, AlternativeUid, DeviceId, EstaId);
        }
    }
}
