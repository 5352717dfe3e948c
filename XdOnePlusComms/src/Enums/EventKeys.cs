/*
 * Keys for a device event's Events dictionary, naming each extra value stored with the event.
 */
namespace XdOnePlusComms.Enums;

public enum EventKeys
{
    Threshold,
    Value,
    Parameter,
    Original,
    New,
    Result,
    PmSize,
    Error,
    Latitude,
    Longitude,
}
