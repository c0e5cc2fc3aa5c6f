using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiveTro.Serializable
{
    #region XML

    /// <summary>
    /// Reply of the raid_configuration GET. raid_mode is the value the POST sets (0-5).
    /// </summary>
    [DataContract(Name = "raid_configuration", Namespace = "")]
    public class RaidConfiguration
    {
        [DataMember(Name = "raid_mode", Order = 1)]
        public string RaidMode { get; set; }
    }

    /// <summary>
    /// Reply of user_raid_status.
    /// </summary>
    [DataContract(Name = "user_raid_status", Namespace = "")]
    public class UserRaidStatus
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }
    }

    #endregion

    #region Filled from XPath

    /// <summary>
    /// Filled by hand from /raid_drives_status (status, status_desc, busy_drive_location/location,
    /// drives/partition_uuid and drives/drive).
    /// </summary>
    public class RaidDrivesStatus
    {
        public string Status { get; set; }
        public string StatusDescription { get; set; }
        public BusyDriveLocation BusyDriveLocation { get; set; }
        public Drives Drives { get; set; }
        public string PartitionUuid { get; set; }
    }

    /// <summary>
    /// Locations of the busy drives.
    /// </summary>
    public class BusyDriveLocation : List<string>
    {
    }

    public class Drives : List<Drive>
    {
    }

    /// <summary>
    /// One drives/drive element; every value is kept as text.
    /// </summary>
    public class Drive
    {
        public string Location { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string DriveSize { get; set; }
        public string ValidDriveList { get; set; }
        public string SmartStatus { get; set; }
        public string RaidMode { get; set; }
        public string Removable { get; set; }
    }

    #endregion
}
