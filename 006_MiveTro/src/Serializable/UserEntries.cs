using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiveTro.Serializable
{
    /// <summary>
    /// One local user, filled by hand from /users/user (user_id, username, fullname, is_admin,
    /// is_password).
    /// </summary>
    public class User
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsPassword { get; set; }
    }

    /// <summary>
    /// The users of a users reply, in reply order.
    /// </summary>
    public class Users : List<User>
    {
    }

    /// <summary>
    /// Reply of the central server's device_users: the device users bound to an account, one
    /// "device_user" element each, like DeviceUsers.
    /// </summary>
    [CollectionDataContract(Name = "device_users", Namespace = "", ItemName = "device_user")]
    [KnownType(typeof(WD2GoDeviceUser[]))]
    public class WD2GoDeviceUsers : List<WD2GoDeviceUser>
    {
    }

    [DataContract(Name = "device_user", Namespace = "")]
    public class WD2GoDeviceUser
    {
        [DataMember(Name = "device_user_id", Order = 1)]
        public string DeviceUserId { get; set; }

        [DataMember(Name = "device_user_auth_code", Order = 2)]
        public string DeviceUserAuthCode { get; set; }
    }
}
