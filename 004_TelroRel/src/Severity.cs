/*
 * Orders severity levels numerically, from INFORMATION at zero to FATALERROR at three.
 */
namespace TelroRel
{
    public enum Severity
    {
        INFORMATION = 0x0,
        WARNING = 0x1,
        ERROR = 0x2,
        FATALERROR = 0x3
    }
}
