/*
 * Defines a callback type that receives a log message.
 */
namespace TelroRel
{
    /// <summary>
    /// Callers may omit location, which then arrives as null.
    /// </summary>
    public delegate void LogMessageDelegate<T1, T2>(string message, string location = null);
}
