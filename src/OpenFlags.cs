/*
 * Opening modes with the distinct bit values 1 and 2, so both can be combined.
 */
namespace RalleRa;

public enum OpenFlags
{
    EXP_OPEN_READONLY = 0x1,
    EXP_OPEN_APPEND = 0x2,
}
