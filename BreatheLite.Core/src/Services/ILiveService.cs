using BreatheLite.Core.Models;
using XdOnePlusComms.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Puts a device in live mode and polls its readings.
/// </summary>
public interface ILiveService
{
    bool IsLogging { get; }

    XdOneDevice? Device { get; }

    XdOnePlusTelemetry LatestReading { get; }

    List<XdOnePlusTelemetry> TelemetryCache { get; }

    Task<bool> StartAsync(XdOneDevice? device, int cacheExpiry = 5);

    Task<bool> StopAsync();
}
