/*
 * Selects which memory region a ClearMemory request acts on; All is value 0.
 */
namespace XdOnePlusComms.Enums;

public enum MemoryType
{
    All,
    Telemetry,
    Events,
    Alarms,
    ShiftSummaries,
}
