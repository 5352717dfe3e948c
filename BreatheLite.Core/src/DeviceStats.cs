namespace BreatheLite.Core.Models;

/// <summary>
/// Represents a snapshot of device resource metrics, including battery level, firmware version, compliance information, and data entry counts for TWA, STEL, events, and telemetry.
/// </summary>
/// <remarks>DeviceStats provides comprehensive statistics about a device's operational state and data usage.
/// It is typically used to monitor device health, report usage metrics, or trigger compliance-related actions.</remarks>
public class DeviceStats
{
    /// <summary>
	/// Initializes a new instance of the DeviceStats class with default values.
	/// </summary>
	public DeviceStats()
    {
        BatteryLevel = 0;
        FirmwareVersion = "0.0.0";
        NewTwa = 0;
        TotalTwa = 0;
        NewStel = 0;
        TotalStel = 0;
        NewEvents = 0;
        TotalEvents = 0;
        NewTelemetry = 0;
        TotalTelemetry = 0;
        NewShiftSummaries = 0;
        TotalShiftSummaries = 0;
        ComplianceCountdown = "Now";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceStats"/> class with
    /// the specified initial values for battery level, firmware version, and
    /// paginated data statistics.
    /// </summary>
    /// <param name="batteryLevel">The current battery level, expressed as a percentage. Valid values are between 0 and 100.</param>
    /// <param name="firmwareVersion">The version string of the device's firmware.</param>
    /// <param name="newTwa">The number of new Time Weighted Average measurements available since the last retrieval.</param>
    /// <param name="totalTwa">The total number of Time Weighted Average measurements stored on the device.</param>
    /// <param name="newStel">The number of new Short Term Exposure Limit measurements available since the last retrieval.</param>
    /// <param name="totalStel">The total number of Short Term Exposure Limit measurements stored on the device.</param>
    /// <param name="newEvents">The number of new device event logs available since the last retrieval.</param>
    /// <param name="totalEvents">The total number of device event logs stored on the device.</param>
    /// <param name="newTelemetry">The number of new internal diagnostic measurements available since the last retrieval.</param>
    /// <param name="totalTelemetry">The total number of internal diagnostic measurements stored on the device.</param>
    /// <param name="newShiftSummaries">The number of shift summaries available since the last retrieval.</param>
    /// <param name="totalShiftSummaries">The total number of shift summaries stored on the device.</param>
    public DeviceStats(byte batteryLevel, string firmwareVersion,
                       uint newTwa, uint totalTwa,
                       uint newStel, uint totalStel,
                       uint newEvents, uint totalEvents,
                       uint newTelemetry, uint totalTelemetry,
                       uint newShiftSummaries, uint totalShiftSummaries)
    {
        BatteryLevel = batteryLevel;
        FirmwareVersion = firmwareVersion;

        NewTwa = newTwa;
        TotalTwa = totalTwa;

        NewStel = newStel;
        TotalStel = totalStel;

        NewEvents = newEvents;
        TotalEvents = totalEvents;

        NewTelemetry = newTelemetry;
        TotalTelemetry = totalTelemetry;

        NewShiftSummaries = newShiftSummaries;
        TotalShiftSummaries = totalShiftSummaries;

        ComplianceCountdown = "Now";
    }

    /// <summary>
    /// Gets or sets the battery level of the device, expressed as a percentage.
    /// </summary>
    public byte BatteryLevel { get; set; }

    /// <summary>
    /// Gets or sets the firmware version information for the device.
    /// </summary>
    public string? FirmwareVersion { get; set; }

    /// <summary>
    /// Gets or sets the deadline by which the device must be checked for compliance, expressed in UTC time.
    /// </summary>
    public DateTimeOffset ComplianceCheckDeadline { get; set; }

    /// <summary>
    /// Gets the countdown to the next compliance report/check, in days, for the exposure range.
    /// </summary>
    public string ComplianceCountdown { get; private set; }

    /// <summary>
    /// Gets the number of new TWA measurements available since the last retrieval.
    /// </summary>
    /// <remarks>This value is useful for determining if new data is available for processing. The value is
    /// reset after each successful retrieval operation.</remarks>
    public uint NewTwa { get; set; }

    /// <summary>
    /// Gets the total number of TWA measurements currently available.
    /// </summary>
    /// <remarks>This value reflects the cumulative count of TWA measurements that have been successfully
    /// collected and can be used for analysis or reporting.</remarks>
    public uint TotalTwa { get; set; }

    /// <summary>
    /// Gets the number of new STEL measurements available since the last retrieval.
    /// </summary>
    /// <remarks>This value is useful for determining if new data is available for processing. The value is
    /// reset after each successful retrieval operation.</remarks>
    public uint NewStel { get; set; }

    /// <summary>
    /// Gets the total number of STEL measurements currently available.
    /// </summary>
    /// <remarks>This value reflects the cumulative count of STEL measurements that have been successfully
    /// collected and can be used for analysis or reporting.</remarks>
    public uint TotalStel { get; set; }

    /// <summary>
    /// Gets the number of new device events since the last retrieval.
    /// </summary>
    /// <remarks>This value is useful for determining if new data is available for processing. The value is
    /// reset after each successful retrieval operation.</remarks>
    public uint NewEvents { get; set; }

    /// <summary>
    /// Gets the total number of internal device event logs currently available.
    /// </summary>
    /// <remarks>This value reflects the cumulative count of device event logs that have been successfully
    /// collected and can be used for analysis or reporting.</remarks>
    public uint TotalEvents { get; set; }

    /// <summary>
    /// Gets the number of new internal device measurements since the last retrieval.
    /// </summary>
    /// <remarks>This value is useful for determining if new data is available for processing. The value is
    /// reset after each successful retrieval operation.</remarks>
    public uint NewTelemetry { get; set; }

    /// <summary>
    /// Gets the total number of internal device measurements currently available.
    /// </summary>
    /// <remarks>This value reflects the cumulative count of internal device measurements that have been
    /// successfully collected and can be used for analysis or reporting.</remarks>
    public uint TotalTelemetry { get; set; }

    /// <summary>
    /// Gets the number of shift summaries since the last retrieval.
    /// </summary>
    /// <remarks>This value is useful for determining if new data is available for processing. The value is
    /// reset after each successful retrieval operation.</remarks>
    public uint NewShiftSummaries { get; set; }

    /// <summary>
    /// Gets the total number of shift summaries currently available.
    /// </summary>
    /// <remarks>This value reflects the cumulative count of shifts that have been successfully recorded
    /// and on the device.</remarks>
    public uint TotalShiftSummaries { get; set; }

    /// <summary>
    /// Updates the compliance countdown based on the time remaining until the compliance check deadline.
    /// </summary>
    /// <remarks>The countdown is expressed as a human-readable string indicating the number of whole days remaining
    /// until the deadline, or "Now" if less than one day remains or the deadline has passed.</remarks>
    /// <returns>Always <see langword="true"/> after the countdown have been updated.</returns>
    public bool CalculateComplianceCountdown()
    {
        var days = (int)(ComplianceCheckDeadline - (DateTimeOffset)DateTime.UtcNow).TotalDays;

        ComplianceCountdown = days switch
        {
            > 1 => $"{days} Days",
            1 => $"{days} Day",
            _ => "Now"
        };

        return true;
    }
}
