namespace BreatheLite.Core.Models;

/// <summary>
/// Represents metadata about the application's version and installation timeline.
/// </summary>
public sealed class AppVersionInfo
{
    /// <summary>
    /// Gets the unique identifier for this instance.
    /// </summary>
    public Guid Id { get; set; } = Guid.CreateVersion7();

    /// <summary>
    /// Gets or sets the version number of the application as of the last update check.
    /// </summary>
    public required string LastSeenVersion { get; set; }

    /// <summary>
    /// Gets or sets the point in time when the application was last recorded as running.
    /// </summary>
    public DateTime LastSeenAt { get; set; }

    /// <summary>
    /// Gets or sets the UTC timestamp of the application's first-ever run.
    /// </summary>
    public DateTime FirstRunAt { get; set; }
}
