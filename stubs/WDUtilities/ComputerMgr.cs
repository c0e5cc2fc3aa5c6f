// Stand-in for ComputerMgr of the maker's WDUtilities library, which cannot be had here.
// Only the member the scan log reads: the running operating system's version text.
using System;

namespace WDUtilities
{
    /// <summary>
    /// Facts about the computer the program runs on.
    /// </summary>
    public static class ComputerMgr
    {
        #region Properties

        /// <summary>
        /// Version text of the running operating system, for example "Microsoft Windows NT
        /// 6.1.7601 Service Pack 1" on Windows or "Unix 6.1.0.0" under mono on Linux.
        /// </summary>
        public static string OSVersion
        {
            get { return Environment.OSVersion.VersionString; }
        }

        #endregion
    }
}
