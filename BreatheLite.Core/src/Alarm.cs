using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace BreatheLite.Core.Models;

/// <summary>
/// Represents an alarm event with associated metadata, including type, timing, particulate measurements, and
/// geographic location.<br/>
/// In the UK at the time of writing alarms consist of TWA, STEL, Background, Setback, and Instrument Faults
/// </summary>
/// <remarks>The Alarm class is typically used to capture and analyze environmental or sensor-based alarms,
/// such as those triggered by particle size thresholds or instrument faults. Each instance holds information about the
/// alarm's triggering conditions, measured values, and the location and device from which the alarm originated. All
/// properties are mutable, allowing for flexible event construction and modification.</remarks>
public class Alarm
{
    /// <summary>
    /// Gets or sets the type of alarm associated with the current event.
    /// </summary>
    public AlarmTypes AlarmType { get; set; }

    /// <summary>
    /// Gets the unique identifier for this instance.
    /// </summary>
    public Guid Id { get; private set; } = Guid.CreateVersion7();

    /// <summary>
    /// Gets or sets the serial number that uniquely identifies the item.
    /// </summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the UTC timestamp indicating when the alarm condition began.
    /// </summary>
    public DateTime StartTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the end time of the alarm.
    /// </summary>
    public DateTime EndTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the particle size category to which the alarm condition applies.
    /// </summary>
    public PmSizes PmSize { get; set; }

    /// <summary>
    /// Gets or sets the threshold value that triggers the alarm condition.
    /// </summary>
    /// <remarks>The interpretation of this threshold depends on the context in which the alarm is used. When
    /// the monitored value exceeds or drops below this threshold, depending on alarm configuration, an alert or
    /// notification is generated. Adjust this value to control the sensitivity of the alarm.</remarks>
    public float Threshold { get; set; }

    /// <summary>
    /// Gets or sets the numeric value associated with this instance.
    /// </summary>
    public float Value { get; set; }

    /// <summary>
    /// Gets or sets the unit of measurement associated with this instance.
    /// </summary>
    public Units Units { get; set; }

    /// <summary>
    /// Gets or sets the geographic latitude coordinate, in decimal degrees, of the event.
    /// </summary>
    public float Latitude { get; set; }

    /// <summary>
    /// Gets or sets the geographic longitude coordinate, in decimal degrees, where the event occurred.
    /// </summary>
    public float Longitude { get; set; }
}
