using XdOnePlusComms.Enums;

namespace BreatheLite.Core.Models;

/// <summary>
/// Represents a compliance check result for a specific particle size measurement at a given point in time.
/// </summary>
/// <remarks>This class encapsulates the results of a compliance check, including the instrument serial number,
/// particle size measured, timestamp, and the outcome of the verification. It is typically used to record and log
/// compliance events for audit, logging, or notification purposes.</remarks>
public class ComplianceCheck
{
    /// <summary>
    /// Gets the unique identifier for this instance.
    /// </summary>
    public Guid Id { get; private set; } = Guid.CreateVersion7();

    /// <summary>
    /// Gets or sets the serial number of the item.
    /// </summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the particle size category to be measured.
    /// </summary>
    public PmSizes PmSize { get; set; }

    /// <summary>
    /// Gets or sets the UTC date and time when the compliance check was performed.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the result of the compliance check.
    /// </summary>
    public ComplianceCheckResult Result { get; set; }
}
