namespace BreatheLite.Core.Models;

/// <summary>
/// A record keyed by instrument serial number that holds both a UTC and a local collection time;
/// nothing here keeps the two consistent.
/// </summary>
public class TelemetryRecord
{
    /// <summary>
    /// The unique identifier for the telemetry record in the database.
    /// </summary>
    public Guid Id { get; set; } = Guid.CreateVersion7();

    /// <summary>
    /// The serial number of the instrument associated with the telemetry, used for identification purposes.
    /// </summary>
    public string SerialNo { get; set; } = string.Empty;

    /// <summary>
    /// The timestamp of when the data was collected, represented as a DateTime object in UTC.
    /// </summary>
    public DateTime UtcDate { get; set; }

    /// <summary>
    /// The local timestamp of when the data was collected, represented as a DateTime object in local time.
    /// </summary>
    public DateTime LocalDate { get; set; }

    public TelemetryRecord()
    {

    }
}
