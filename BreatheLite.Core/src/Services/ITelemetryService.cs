using BreatheLite.Core.Models;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Stores the telemetry downloaded from devices and reads it back in the units asked for.
/// </summary>
public interface ITelemetryService
{
    Task<List<Telemetry>?> GetAsync(string serialNumber, DateTime startDate, DateTime endDate, Units units, bool utcTime = false);

    Task<List<Telemetry>?> GetAsync(List<string> serialNumbers, DateTime startDate, DateTime endDate, Units units);

    Task<int> InsertAsync(string serialNumber, XdOnePlusTelemetry item);

    Task<int> InsertAsync(string serialNumber, List<XdOnePlusTelemetry> items);

    Telemetry Convert(string serialNumber, XdOnePlusTelemetry telemetry);

    Task<bool> AnyExistsAsync();
}
