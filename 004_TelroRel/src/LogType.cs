/*
 * Defines four log type values, numbered explicitly from zero to three.
 */
namespace TelroRel
{
    public enum LogType
    {
        EVENT = 0x0,
        TXT = 0x1,
        XML = 0x2,
        NULL = 0x3
    }
}
