using Jalmebex.Particulates.Enums;

namespace BreatheLite.Core.Models;

/// <summary>
/// Represents an event that occurred on a device, including its type, timestamp, result, and optional error message.
/// </summary>
/// <remarks>The DeviceEvent class is typically used to record and transmit information about device-related
/// actions, such as configuration changes or status updates. The EventType property indicates the nature of the event,
/// while Result and Error capture the outcome of the event. This class is suitable for logging, auditing, or
/// communicating device event information within a system.</remarks>
public class DeviceEvent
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
    /// Gets or sets the type of event represented by this instance.
    /// </summary>
    public EventType EventType { get; set; }

    /// <summary>
    /// Gets or sets the UTC timestamp indicating when the event occurred.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the result associated with the event.
    /// </summary>
    public string Result { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the error message associated with the device event, if any.
    /// </summary>
    /// <remarks>The Error property typically contains a description of any issue that occurred during the
    /// device operation. It is intended to be transmitted or logged for device event reporting. If no error occurred,
    /// the property should be null or empty.</remarks>
    public string Error { get; set; } = string.Empty;
}
