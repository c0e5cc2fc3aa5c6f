/*
 * Declares the data contracts that map device replies onto objects. They cover firmware status and
 * updates, storage usage, system information and state, owner settings, device identity and ports,
 * and device-user records. Each class names its element and fixes member order, and the empty
 * Namespace keeps elements unqualified instead of expecting a CLR-derived namespace. Most values,
 * including flags, sizes, times and percentages, are kept as strings for callers to parse. Only
 * storage figures, DeviceUserDevice ports and the auto-install day and hour are numeric.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace MiveTro.Serializable
{
    [DataContract(Name = "port_test", Namespace = "")]
    public class PortTest
    {
        [DataMember(Name = "deviceid", Order = 1)]
        public string DeviceId { get; set; }
    }

    /// <summary>
    /// Shares the element name "device" with DeviceInfo; the type the caller requests decides which
    /// one is filled.
    /// </summary>
    [DataContract(Name = "device", Namespace = "")]
    public class DeviceStatus
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }
    }

    [DataContract(Name = "firmware_info", Namespace = "")]
    public class FirmwareUpdateInformation
    {
        /// <summary>
        /// The firmware reply nests three parts: the installed package, an availability flag with
        /// its package, and an upgrades block holding one Upgrade.
        /// </summary>
        [DataMember(Name = "current_firmware", Order = 1)]
        public CurrentFirmware CurrentFirmware { get; set; }

        [DataMember(Name = "firmware_update_available", Order = 2)]
        public FirmwareUpdateAvailable FirmwareUpdateAvailable { get; set; }

        /// <summary>
        /// Upgrades carries its own available flag and message beside the nested upgrade.
        /// </summary>
        [DataMember(Name="upgrades", Order=3)]
        public Upgrades Upgrades { get; set; }
    }
    
    
    [DataContract(Name = "current_firmware", Namespace = "")]
    public class CurrentFirmware
    {
        [DataMember(Name="package", Order=1)]
        public Package Package { get; set; }
    }
    
    [DataContract(Name = "package", Namespace = "")]
    public class Package
    {
        [DataMember(Name="name", Order=1)]
        public string Name { get; set; }

        [DataMember(Name="version", Order=2)]
        public string Version { get; set; }

        [DataMember(Name="description", Order=3)]
        public string Description { get; set; }

        /// <summary>
        /// Build and upgrade times are kept as raw strings, so no date format is assumed here.
        /// </summary>
        [DataMember(Name = "package_build_time", Order=4)]
        public string PackageBuildTime { get; set; }

        [DataMember(Name="last_upgrade_time", Order=5)]
        public string LastUpgradeTime { get; set; }        
    }

    [DataContract(Name = "firmware_update_available", Namespace = "")]
    public class FirmwareUpdateAvailable
    {
        /// <summary>
        /// Available is a string, not a bool, so the caller must compare its text.
        /// </summary>
        [DataMember(Name="available", Order=1)]
        public string Available { get; set; }
        
        [DataMember(Name="package", Order=2)]
        public Package Package { get; set; }
    }
    
    [DataContract(Name = "upgrades", Namespace = "")]
    public class Upgrades
    {
        [DataMember(Name="available", Order=1)]
        public string Available { get; set; }
        
        /// <summary>
        /// A message exists both here and in Upgrade, so a caller must pick which level to read.
        /// </summary>
        [DataMember(Name="message", Order=2)]
        public string Message { get; set; }

        /// <summary>
        /// Holds a single Upgrade, not a list.
        /// </summary>
        [DataMember(Name="upgrade", Order=3)]
        public Upgrade Upgrade { get; set; }

    }
    
    [DataContract(Name = "upgrade", Namespace = "")]
    public class Upgrade
    {
        [DataMember(Name="version", Order=1)]
        public string Version { get; set; }
        
        [DataMember(Name="image", Order=2)]
        public string Image { get; set; }

        /// <summary>
        /// File size stays a string and must be parsed before any arithmetic.
        /// </summary>
        [DataMember(Name="filesize", Order=3)]
        public string FileSize { get; set; }

        [DataMember(Name="releasenotes", Order=4)]
        public string ReleaseNotes { get; set; }

        [DataMember(Name="message", Order=5)]
        public string Message { get; set; }
    }

    [DataContract(Name = "firmware_update", Namespace = "")]
    public class FirmwareUpdateProgress
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }

        /// <summary>
        /// Progress is a string too; a caller wanting a percentage must parse it and handle a
        /// missing value.
        /// </summary>
        [DataMember(Name = "completion_percent", Order = 2)]
        public string CompletionPercent { get; set; }

        [DataMember(Name = "error_code", Order = 3)]
        public string ErrorCode { get; set; }

        [DataMember(Name = "error_description", Order = 4)]
        public string ErrorDescription { get; set; }
    }

    /// <summary>
    /// FirmwareUpdateStatus and FirmwareUpdateConfig both use the root
    /// "firmware_update_configuration". The first reads only status, the second reads the
    /// auto-install settings.
    /// </summary>
    [DataContract(Name = "firmware_update_configuration", Namespace = "")]
    public class FirmwareUpdateStatus
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }
    }

    [DataContract(Name = "firmware_update_configuration", Namespace = "")]
    public class FirmwareUpdateConfig
    {
        /// <summary>
        /// These are the same field names OrionMBL.SetAutoUpdateFirmware posts, where auto_install
        /// is sent as "enable" or "disable".
        /// </summary>
        [DataMember(Name = "auto_install", Order = 1)]
        public string AutoInstall { get; set; }

        /// <summary>
        /// Day and hour are read as ulong, so a non-numeric value in the reply makes
        /// deserialization fail, even though the setter posts them as free strings.
        /// </summary>
        [DataMember(Name = "auto_install_day", Order = 2)]
        public ulong AutoInstallDay { get; set; }

        [DataMember(Name = "auto_install_hour", Order = 3)]
        public ulong AutoInstallHour { get; set; }
    }





    [KnownType(typeof(ShareUsageEntries))]
    [DataContract(Name = "storage_usage", Namespace = "")]
    public class StorageUsage
    {
        /// <summary>
        /// Storage figures are UInt64, so values past the UInt32 range fit; a negative or
        /// non-numeric value fails to deserialize.
        /// </summary>
        [DataMember(Name = "size", Order = 1)]
        public UInt64 Size { get; set; }

        /// <summary>
        /// Usage and the per-category totals are separate figures; nothing here checks that the
        /// categories add up to Usage.
        /// </summary>
        [DataMember(Name = "usage", Order = 2)]
        public UInt64 Usage { get; set; }

        [DataMember(Name = "video", Order = 3)]
        public UInt64 Video { get; set; }

        [DataMember(Name = "photos", Order = 4)]
        public UInt64 Photos { get; set; }

        [DataMember(Name = "music", Order = 5)]
        public UInt64 Music { get; set; }

        [DataMember(Name = "other", Order = 6)]
        public UInt64 Other { get; set; }

        /// <summary>
        /// Per-share figures come as a nested "shares" element of ShareUsageEntry items.
        /// </summary>
        [DataMember(Name="shares", Order=7)]
        public Collection<ShareUsageEntry> Shares { get; set; }

    }

    [DataContract(Name="system_information", Namespace="")]
    public class SystemInformation
    {
        /// <summary>
        /// System information is text throughout, so model numbers and serials keep any leading
        /// zeros.
        /// </summary>
        [DataMember(Name="manufacturer", Order=1)]
        public string Manufacturer { get; set; }

        [DataMember(Name="manufacturer_url", Order=2)]
        public string ManufacturerUrl { get; set; }

        [DataMember(Name = "model_description", Order = 3)]
        public string ModelDescription { get; set; }

        [DataMember(Name = "model_name", Order = 4)]
        public string ModelName { get; set; }

        [DataMember(Name = "model_url", Order = 5)]
        public string ModelUrl { get; set; }

        [DataMember(Name = "model_number", Order = 6)]
        public string ModelNumber { get; set; }

        [DataMember(Name = "host_name", Order = 7)]
        public string HostName { get; set; }

        /// <summary>
        /// Capacity is text here, unlike the numeric figures in StorageUsage.
        /// </summary>
        [DataMember(Name = "capacity", Order = 8)]
        public string Capacity { get; set; }

        [DataMember(Name = "serial_number", Order = 9)]
        public string SerialNumber { get; set; }

        [DataMember(Name = "master_drive_serial_number", Order = 10)]
        public string MasterDriveSerialNumber { get; set; }

        [DataMember(Name = "mac_address", Order = 11)]
        public string MacAddress { get; set; }

        [DataMember(Name = "uuid", Order = 12)]
        public string Uuid { get; set; }

        [DataMember(Name = "wd2go_server", Order = 13)]
        public string WD2GoServer { get; set; }

        [DataMember(Name = "dlna_server", Order = 14)]
        public string DLNAServer { get; set; }
    }

    [DataContract(Name = "system_state", Namespace = "")]
    public class SystemState
    {
        /// <summary>
        /// Every state field, temperature and free space included, is a string as sent by the
        /// device.
        /// </summary>
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }

        [DataMember(Name = "temperature", Order = 2)]
        public string Temperature { get; set; }
    
        [DataMember(Name = "smart", Order = 3)]
        public string Smart { get; set; }

        [DataMember(Name = "volume", Order = 4)]
        public string Volume { get; set; }

        [DataMember(Name = "free_space", Order = 5)]
        public string FreeSpace { get; set; }

        [DataMember(Name = "reported_status", Order = 6)]
        public string ReportedStatus { get; set; }
    }
     
    [DataContract(Name = "owner_configuration", Namespace = "")]
    public class OwnerConfiguration
    {
        [DataMember(Name = "owner_name", Order = 1)]
        public string OwnerName { get; set; }
        
        [DataMember(Name = "fullname", Order = 2)]
        public string FullName { get; set; }

        /// <summary>
        /// The empty-password marker is a string, not a bool, so callers test its text.
        /// </summary>
        [DataMember(Name = "empty_passwd", Order = 3)]
        public string EmptyPassword { get; set; }
    }

    [DataContract(Name = "version", Namespace = "")]
    public class FWVersion
    {
        [DataMember(Name = "firmware", Order = 1)]
        public string Firmware { get; set; }
    }

    [DataContract(Name = "device", Namespace = "")]
    public class DeviceInfo
    {
        /// <summary>
        /// All eleven members are strings, ports included, unlike the UInt32 ports of
        /// DeviceUserDevice.
        /// </summary>
        [DataMember(Name = "device_id", Order = 1)]
        public string DeviceID { get; set; }
        
        [DataMember(Name = "device_type", Order = 2)]
        public string DeviceType { get; set; }

        [DataMember(Name = "communication_status", Order = 3)]
        public string CommunicationStatus { get; set; }

        /// <summary>
        /// Flags such as remote_access and default_ports_only are strings, and callers compare
        /// their text.
        /// </summary>
        [DataMember(Name = "remote_access", Order = 4)]
        public string RemoteAccess { get; set; }

        [DataMember(Name = "local_ip", Order = 5)]
        public string LocalIP { get; set; }

        [DataMember(Name = "default_ports_only", Order = 6)]
        public string DefaultPortsOnly { get; set; }

        [DataMember(Name = "manual_port_forward", Order = 7)]
        public string ManualPortForward { get; set; }

        [DataMember(Name = "manual_external_http_port", Order = 8)]
        public string ManualExternalHttpPort { get; set; }

        [DataMember(Name = "manual_external_https_port", Order = 9)]
        public string ManualExternalHttpsPort { get; set; }

        [DataMember(Name = "internal_port", Order = 10)]
        public string InternalPort { get; set; }

        [DataMember(Name = "internal_ssl_port", Order = 11)]
        public string InternalSSLPort { get; set; }
    }

    [DataContract(Name = "device_description", Namespace = "")]
    public class DeviceDescription
    {
        /// <summary>
        /// These element names match the machine_name and machine_desc form fields that
        /// OrionMBL.RenameHostname posts.
        /// </summary>
        [DataMember(Name = "machine_name", Order = 1)]
        public string MachineName { get; set; }

        [DataMember(Name = "machine_desc", Order = 2)]
        public string MachineDescription { get; set; }
    }

    /// <summary>
    /// Holds one device user's full record and is the item type of DeviceUsers. DeviceUserDAC and
    /// DeviceUser use the same element name, so the requested type decides which fields are bound.
    /// </summary>
    [DataContract(Name="device_user", Namespace="")]
    public class DeviceUserInfo
    {
        [DataMember(Name = "device_user_id", Order = 1)]
        public string DeviceUserId { get; set; }
        
        [DataMember(Name = "device_user_auth_code", Order = 2)]
        public string DeviceUserAuthCode { get; set; }
        
        [DataMember(Name = "user_name", Order = 3)]
        public string UserName { get; set; }
        
        /// <summary>
        /// The registration date, DAC expiration, active flag and WAN flag are all strings; no
        /// parsing happens here.
        /// </summary>
        [DataMember(Name = "device_reg_date", Order = 4)]
        public string DeviceRegDate { get; set; }
        
        [DataMember(Name = "type", Order = 5)]
        public string Type { get; set; }
        
        [DataMember(Name = "name", Order = 6)]
        public string Name { get; set; }
        
        [DataMember(Name = "active", Order = 7)]
        public string Active { get; set; }
        
        [DataMember(Name = "email", Order = 8)]
        public string Email { get; set; }
        
        [DataMember(Name = "dac", Order = 9)]
        public string DAC { get; set; }
        
        [DataMember(Name = "dac_expiration", Order = 10)]
        public string DACExpiration { get; set; }
        
        [DataMember(Name = "type_name", Order = 11)]
        public string TypeName { get; set; }
        
        [DataMember(Name = "application", Order = 12)]
        public string Application { get; set; }
        
        [DataMember(Name = "enable_wan_access", Order = 13)]
        public string EnableWanAccess { get; set; }
        
        [DataMember(Name = "user_id", Order = 14)]
        public string UserId { get; set; }
    }

    /// <summary>
    /// Reads a "device_users" list whose "device_user" items each become a DeviceUserInfo; an empty
    /// list element gives an empty collection.
    /// </summary>
    [CollectionDataContract(Name = "device_users", Namespace = "", ItemName = "device_user")]
    [KnownType(typeof(DeviceUserInfo[]))]
    public class DeviceUsers : List<DeviceUserInfo>
    {
    }

    [DataContract(Name="device_user", Namespace="")]
    public class DeviceUserDAC
    {
        [DataMember(Name="device_user_id", Order=1)]
        public string DeviceUserId { get; set; }
        
        /// <summary>
        /// This contract reads device_user_auth, while DeviceUserInfo reads device_user_auth_code,
        /// so the two are not interchangeable.
        /// </summary>
        [DataMember(Name="device_user_auth", Order=2)]
        public string DeviceUserAuth { get; set; }
        
        [DataMember(Name="dac", Order=3)]
        public string Dac { get; set; }
        
        [DataMember(Name="dac_expiration", Order=4)]
        public string DacExpiration { get; set; }
    }

    [DataContract(Name = "device_user", Namespace = "")]
    public class DeviceUser
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }

        [DataMember(Name = "device_user_id", Order = 2)]
        public string DeviceUserId { get; set; }

        /// <summary>
        /// Filled from a nested "device" element, because the DataMember name is what is matched,
        /// not the "device_userDevice" contract name.
        /// </summary>
        [DataMember(Name = "device", Order = 3)]
        public DeviceUserDevice Device { get; set; }
    }

    [DataContract(Name="device_userDevice", Namespace="")]
    public class DeviceUserDevice
    {
        [DataMember(Name="name", Order=1)]
        public string Name { get; set; }
        
        [DataMember(Name="user_sub_domain", Order=2)]
        public string UserSubDomain { get; set; }
        
        [DataMember(Name="server_domain", Order=3)]
        public string ServerDomain { get; set; }

        /// <summary>
        /// Ports are UInt32, so a negative or non-numeric port fails deserialization.
        /// </summary>
        [DataMember(Name="http_port", Order=4)]
        public UInt32 HttpPort { get; set; }

        [DataMember(Name="https_port", Order=5)]
        public UInt32 HttpsPort { get; set; }
        
        [DataMember(Name="local_ip", Order=6)]
        public string LocalIp { get; set; }
        
        [DataMember(Name="type", Order=7)]
        public string Type { get; set; }

        /// <summary>
        /// Local ports are kept apart from http_port and https_port.
        /// </summary>
        [DataMember(Name="local_http_port", Order=8)]
        public UInt32 LocalHttpPort { get; set; }

        [DataMember(Name="local_https_port", Order=9)]
        public UInt32 LocalHttpsPort { get; set; }
    }

    /// <summary>
    /// Activation reply with device and user ids, auth value, subdomain and status, all as strings.
    /// </summary>
    [DataContract(Name="device_user_activation", Namespace="")]
    public class DeviceUserActivation
    {
        [DataMember(Name = "device_id", Order = 1)]
        public string DeviceId { get; set; }

        [DataMember(Name="device_user_id", Order=2)]
        public string DeviceUserId { get; set; }

        [DataMember(Name = "device_user_auth", Order = 3)]
        public string DeviceUserAuth { get; set; }

        [DataMember(Name = "device_subdomain", Order = 4)]
        public string DeviceSubdomain { get; set; }

        /// <summary>
        /// Status comes last in this contract but first in DeviceUser, so member order differs per
        /// contract.
        /// </summary>
        [DataMember(Name = "status", Order = 5)]
        public string Status { get; set; }
    }
}
