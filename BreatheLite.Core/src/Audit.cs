namespace BreatheLite.Core.Models;

/// <summary>
/// Represents an auditable change to a parameter
/// </summary>
/// <remarks>Each Audit instance captures the timestamp, parameter and the new value. This class is
/// typically used to help track and review changes in device configuration.</remarks>
public class Audit
{
    /// <summary>
    /// Gets the unique identifier for this instance.
    /// </summary>
    public Guid Id { get; private set; } = Guid.CreateVersion7();

    /// <summary>
    /// Gets or sets the serial number that uniquely identifies the device.
    /// </summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the timestamp indicating when the parameter change was recorded.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Gets or sets ThresholdSet, ServiceInterval, BusBar, etc.
    /// </summary>
    public uint Parameter { get; set; }

    /// <summary>
    /// Gets or sets the original value of the parameter before any changes were applied.
    /// </summary>
    public uint Original { get; set; }

    /// <summary>
    /// Gets or sets the latest value that should be used for the parameter.
    /// </summary>
    public uint New { get; set; }
}
