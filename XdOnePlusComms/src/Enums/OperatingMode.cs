/*
 * Device operating modes, read and written through the Get and SetOperatingMode calls.
 */
namespace XdOnePlusComms.Enums;

public enum OperatingMode
{
    Normal,
    Cab,
    DataLog,
    Live
}
