using XdOnePlusComms.Models;

namespace BreatheLite.Core.Models;


/// <summary>
/// Represents statistics for devices used to track the number of new STEL, TWA, telemetry, and event readings.
/// </summary>
/// <remarks>Use this class to monitor and report metrics related to device activity and data collection over a
/// specific session or reporting period. Each property indicates the count of new records received since the last
/// update. This class is typically used in monitoring dashboards and data export operations involving device
/// telemetry.</remarks>
public class DeviceDownloadStats
{
    /// <summary>
    /// XD-One+ comms ping result.
    /// </summary>
    public XdOnePlusPingResult PingResult { get; set; }

    /// <summary>
    /// Gets or sets the number of new STEL readings.
    /// </summary>
    public uint NewStel { get; set; }

    /// <summary>
    /// Gets or sets the number of new TWA readings.
    /// </summary>
    public uint NewTwa { get; set; }

    /// <summary>
    /// Gets or sets the number of new Telemetry readings.
    /// </summary>
    public uint NewTelemetry { get; set; }

    /// <summary>
    /// Gets or sets the number of new Event readings.
    /// </summary>
    public uint NewEvents { get; set; }

    /// <summary>
    /// Gets or sets the number of new shift summaries readings.
    /// </summary>
    public uint NewShiftSummaries { get; set; }
}
