using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiveTro.Serializable
{
    #region XML

    /// <summary>
    /// Reply of share_names: one "share" element for each share.
    /// </summary>
    [CollectionDataContract(Name = "share_names", Namespace = "", ItemName = "share")]
    [KnownType(typeof(ShareNamesShare[]))]
    public class ShareNames : List<ShareNamesShare>
    {
    }

    [DataContract(Name = "share", Namespace = "")]
    public class ShareNamesShare
    {
        [DataMember(Name = "share_name", Order = 1)]
        public string ShareName { get; set; }
    }

    /// <summary>
    /// Reply of the shares/{name} POST and DELETE calls.
    /// </summary>
    [DataContract(Name = "shares", Namespace = "")]
    public class SharesStatus
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }
    }

    /// <summary>
    /// Reply of the share_access POST.
    /// </summary>
    [DataContract(Name = "share_access", Namespace = "")]
    public class ShareAccessStatus
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }
    }

    /// <summary>
    /// The "shares" list inside storage_usage, one "share" element for each share.
    /// </summary>
    [CollectionDataContract(Name = "shares", Namespace = "", ItemName = "share")]
    [KnownType(typeof(ShareUsageEntry[]))]
    public class ShareUsageEntries : List<ShareUsageEntry>
    {
    }

    [DataContract(Name = "share", Namespace = "")]
    public class ShareUsageEntry
    {
        [DataMember(Name = "share_name", Order = 1)]
        public string ShareName { get; set; }

        [DataMember(Name = "usage", Order = 2)]
        public UInt64 Usage { get; set; }
    }

    #endregion

    #region JSON

    /// <summary>
    /// JSON reply of shares?format=json and shares/{name}?format=json:
    /// { "shares": { "share": [ { ... }, ... ] } }.
    /// </summary>
    [DataContract(Name = "shares_root", Namespace = "")]
    public class SharesRoot
    {
        [DataMember(Name = "shares", Order = 1)]
        public ShareList Shares { get; set; }
    }

    /// <summary>
    /// The member is named "shares" in lower case because the callers read it by that name.
    /// </summary>
    [DataContract(Name = "shares", Namespace = "")]
    public class ShareList
    {
        [DataMember(Name = "share", Order = 1)]
        public Share[] shares { get; set; }
    }

    /// <summary>
    /// One share. The flags are JSON booleans, and share_access is the single grant the device
    /// reports for the share.
    /// </summary>
    [DataContract(Name = "share", Namespace = "")]
    public class Share
    {
        [DataMember(Name = "share_name", Order = 1)]
        public string ShareName { get; set; }

        [DataMember(Name = "public_access", Order = 2)]
        public bool PublicAccess { get; set; }

        [DataMember(Name = "remote_access", Order = 3)]
        public bool RemoteAccess { get; set; }

        [DataMember(Name = "share_access", Order = 4)]
        public ShareAccess ShareAccess { get; set; }
    }

    /// <summary>
    /// JSON reply of share_access/{name}?format=json:
    /// { "share_access_list": { "share_access": [ { ... }, ... ] } }.
    /// </summary>
    [DataContract(Name = "share_access_root", Namespace = "")]
    public class ShareAccessRoot
    {
        [DataMember(Name = "share_access_list", Order = 1)]
        public ShareAccessList ShareAccess { get; set; }
    }

    [DataContract(Name = "share_access_list", Namespace = "")]
    public class ShareAccessList
    {
        [DataMember(Name = "share_access", Order = 1)]
        public ShareAccess[] ShareAccesses { get; set; }
    }

    /// <summary>
    /// One grant: Access is "RW" or "RO".
    /// </summary>
    [DataContract(Name = "share_access", Namespace = "")]
    public class ShareAccess
    {
        [DataMember(Name = "user_id", Order = 1)]
        public string UserId { get; set; }

        [DataMember(Name = "username", Order = 2)]
        public string UserName { get; set; }

        [DataMember(Name = "access", Order = 3)]
        public string Access { get; set; }
    }

    #endregion
}
