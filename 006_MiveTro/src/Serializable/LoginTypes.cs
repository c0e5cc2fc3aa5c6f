using System.Runtime.Serialization;

namespace MiveTro.Serializable
{
    /// <summary>
    /// Reply of eula_acceptance. Accepted is "yes" once the EULA has been accepted, which is the
    /// value that a POST with accepted=yes sets.
    /// </summary>
    [DataContract(Name = "eula_acceptance", Namespace = "")]
    public class EulaAcceptance
    {
        [DataMember(Name = "accepted", Order = 1)]
        public string Accepted { get; set; }
    }

    /// <summary>
    /// Reply of local_login?username=&amp;password=.
    /// </summary>
    [DataContract(Name = "local_login", Namespace = "")]
    public class LocalLogin
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }
    }

    /// <summary>
    /// Reply of login. UserId is handed back to the caller as the logged in user's id.
    /// </summary>
    [DataContract(Name = "login", Namespace = "")]
    public class Login
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }

        [DataMember(Name = "user_id", Order = 2)]
        public string UserId { get; set; }
    }

    /// <summary>
    /// Reply of logout.
    /// </summary>
    [DataContract(Name = "logout", Namespace = "")]
    public class Logout
    {
        [DataMember(Name = "status", Order = 1)]
        public string Status { get; set; }
    }
}
