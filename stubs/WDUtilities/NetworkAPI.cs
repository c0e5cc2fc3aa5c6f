// Stand-in for NetworkAPI of the maker's WDUtilities library, which wraps Windows' network
// redirector (drive mapping, share connections, share listing). This machine has no redirector and
// no SMB shares, so a plain stand-in (Linux, under mono) lets the device tests' own code run:
// share \\<server>\<share> is the local folder <ShareRoot>/<server>/<share> (appSettings key
// "ShareRoot", default a "shares" folder under the temp dir), and a local folder path counts as a
// share itself. A mapped drive "Z:" is a symbolic link named "Z:\" in the current folder, which is
// the name Directory.Exists("Z:\\") looks up under mono on Linux. Credentials are not checked.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace WDUtilities
{
    /// <summary>
    /// Maps shares to drive letters, connects to and disconnects from shares, and lists a server's
    /// disk shares. Every call answers an <see cref="ErrorCodes"/> value instead of throwing.
    /// </summary>
    public static class NetworkAPI
    {
        #region Error codes

        /// <summary>
        /// Results of the calls, with the Win32 / LAN Manager values of the same names.
        /// </summary>
        public enum ErrorCodes
        {
            /// <summary>The call succeeded.</summary>
            NO_ERROR = 0,

            /// <summary>The drive link could not be made or removed for lack of rights.</summary>
            ERROR_ACCESS_DENIED = 5,

            /// <summary>No folder stands behind the share path or server.</summary>
            ERROR_BAD_NETPATH = 53,

            /// <summary>The drive name is not a letter followed by a colon.</summary>
            ERROR_BAD_DEVICE = 1200,

            /// <summary>The drive letter is already in use.</summary>
            ERROR_DEVICE_ALREADY_REMEMBERED = 1202,

            /// <summary>The drive link could not be made or removed for another reason.</summary>
            ERROR_EXTENDED_ERROR = 1208,

            /// <summary>The server is already connected with other credentials (not raised here).</summary>
            ERROR_SESSION_CREDENTIAL_CONFLICT = 1219,

            /// <summary>The share is already in use (NERR_DuplicateShare; not raised here).</summary>
            ERROR_DUPLICATE_SHARE = 2118,

            /// <summary>There is no such drive mapping or share connection to remove.</summary>
            ERROR_NOT_CONNECTED = 2250
        }

        #endregion

        #region Fields

        /// <summary>
        /// errno values that mean the caller lacks rights: EPERM, EACCES, EROFS.
        /// </summary>
        private static readonly int[] _AccessErrors = { 1, 13, 30 };

        /// <summary>
        /// errno value of a link name that already exists.
        /// </summary>
        private const int _EEXIST = 17;

        /// <summary>
        /// Share folders connected by MapNetworkPath (connections without a drive letter).
        /// </summary>
        private static readonly HashSet<string> _ConnectedPaths = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Drives mapped by MapNetworkDrive in this process, and the share folder each reaches.
        /// </summary>
        private static readonly Dictionary<string, string> _MappedDrives = new Dictionary<string, string>(StringComparer.Ordinal);

        #endregion

        #region Properties

        /// <summary>
        /// The folder holding one sub folder per server, each holding one folder per share.
        /// </summary>
        private static string ShareRoot
        {
            get
            {
                string shareRoot = ConfigurationManager.AppSettings["ShareRoot"];
                return string.IsNullOrEmpty(shareRoot) ? Path.Combine(Path.GetTempPath(), "shares") : shareRoot;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Maps a share to a drive letter, so that the drive's root ("Z:\") reaches the share's
        /// folder.
        /// </summary>
        /// <param name="uncPath">Share path (\\server\share) or local folder.</param>
        /// <param name="drive">Drive such as "Z:".</param>
        /// <param name="user">User name, or null for the current user (not checked here).</param>
        /// <param name="password">Password, or null for the current user's (not checked here).</param>
        /// <param name="persistent">Whether Windows restores the mapping at logon (ignored here).</param>
        /// <param name="interactive">Whether Windows may prompt for credentials (ignored here).</param>
        /// <returns>NO_ERROR; ERROR_BAD_NETPATH when no folder stands behind the path;
        /// ERROR_DEVICE_ALREADY_REMEMBERED when the drive is in use; ERROR_BAD_DEVICE for a bad
        /// drive name; ERROR_ACCESS_DENIED or ERROR_EXTENDED_ERROR when the link cannot be made.</returns>
        public static ErrorCodes MapNetworkDrive(string uncPath, string drive, string user, SecureString password, bool persistent, bool interactive)
        {
            if (drive == null || drive.Length != 2 || !char.IsLetter(drive[0]) || drive[1] != ':')
            {
                return ErrorCodes.ERROR_BAD_DEVICE;
            }

            string folder = GetShareFolder(uncPath);
            if (folder == null || !Directory.Exists(folder))
            {
                return ErrorCodes.ERROR_BAD_NETPATH;
            }

            if (symlink(folder, GetDriveRoot(drive)) != 0)
            {
                int errno = Marshal.GetLastWin32Error();
                return errno == _EEXIST ? ErrorCodes.ERROR_DEVICE_ALREADY_REMEMBERED : FromErrno(errno);
            }

            _MappedDrives[drive] = folder;
            return ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Connects to a share without a drive letter.
        /// </summary>
        /// <param name="path">Share path (\\server\share) or local folder.</param>
        /// <param name="user">User name (not checked here).</param>
        /// <param name="password">Password (not checked here).</param>
        /// <param name="owner">Window that would own a credential prompt; none is shown here.</param>
        /// <returns>NO_ERROR, or ERROR_BAD_NETPATH when no folder stands behind the path.</returns>
        public static ErrorCodes MapNetworkPath(string path, string user, string password, object owner)
        {
            string folder = GetShareFolder(path);
            if (folder == null || !Directory.Exists(folder))
            {
                return ErrorCodes.ERROR_BAD_NETPATH;
            }

            _ConnectedPaths.Add(folder);
            return ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Ends the connection to a share: forgets what MapNetworkPath recorded for it. A drive
        /// mapped to the share also counts as a connection to it; the drive itself stays until
        /// DeleteConnection removes it.
        /// </summary>
        /// <param name="path">Share path (\\server\share) or local folder.</param>
        /// <returns>NO_ERROR, or ERROR_NOT_CONNECTED when nothing connects to the share.</returns>
        public static ErrorCodes DeleteMappedNetworkPath(string path)
        {
            string folder = GetShareFolder(path);
            if (folder == null)
            {
                return ErrorCodes.ERROR_NOT_CONNECTED;
            }

            bool wasConnected = _ConnectedPaths.Remove(folder);
            if (!wasConnected && !_MappedDrives.ContainsValue(folder))
            {
                return ErrorCodes.ERROR_NOT_CONNECTED;
            }
            return ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Removes a drive mapping.
        /// </summary>
        /// <param name="uncServerName">Machine the mapping belongs to; there is only this one here.</param>
        /// <param name="name">Drive such as "Z:".</param>
        /// <returns>NO_ERROR; ERROR_NOT_CONNECTED when the drive is not mapped; ERROR_ACCESS_DENIED
        /// or ERROR_EXTENDED_ERROR when the link cannot be removed.</returns>
        public static ErrorCodes DeleteConnection(string uncServerName, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return ErrorCodes.ERROR_NOT_CONNECTED;
            }

            // Only a symbolic link is a mapped drive; a file or folder of that name is left alone.
            string driveRoot = GetDriveRoot(name);
            if (readlink(driveRoot, new byte[1], (IntPtr)1).ToInt64() < 0)
            {
                return ErrorCodes.ERROR_NOT_CONNECTED;
            }

            if (unlink(driveRoot) != 0)
            {
                return FromErrno(Marshal.GetLastWin32Error());
            }

            _MappedDrives.Remove(name);
            return ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Lists the disk shares of a server: the folders in its folder under ShareRoot.
        /// </summary>
        /// <param name="server">Server name or IP address.</param>
        /// <param name="shares">The share names, sorted; empty on failure.</param>
        /// <returns>NO_ERROR, or ERROR_BAD_NETPATH when the server has no folder.</returns>
        public static ErrorCodes EnumNetDiskShares(string server, out List<string> shares)
        {
            shares = new List<string>();
            if (string.IsNullOrEmpty(server))
            {
                return ErrorCodes.ERROR_BAD_NETPATH;
            }

            string serverFolder = Path.Combine(ShareRoot, server.TrimStart('\\'));
            if (!Directory.Exists(serverFolder))
            {
                return ErrorCodes.ERROR_BAD_NETPATH;
            }

            foreach (string shareFolder in Directory.GetDirectories(serverFolder))
            {
                shares.Add(Path.GetFileName(shareFolder));
            }
            shares.Sort(StringComparer.Ordinal);
            return ErrorCodes.NO_ERROR;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The local folder behind a share path (\\server\share[\more] under ShareRoot) or a local
        /// folder path; null for a path that names no share.
        /// </summary>
        private static string GetShareFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (path.StartsWith(@"\\"))
            {
                string[] parts = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                return parts.Length < 2 ? null : Path.GetFullPath(Path.Combine(ShareRoot, Path.Combine(parts)));
            }

            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The drive's root as the callers name it ("Z:" gives "Z:\"), a name in the current folder.
        /// </summary>
        private static string GetDriveRoot(string drive)
        {
            return drive + "\\";
        }

        /// <summary>
        /// The error code for a failed link call's errno.
        /// </summary>
        private static ErrorCodes FromErrno(int errno)
        {
            return Array.IndexOf(_AccessErrors, errno) >= 0 ? ErrorCodes.ERROR_ACCESS_DENIED : ErrorCodes.ERROR_EXTENDED_ERROR;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlink(string path);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        #endregion
    }
}
