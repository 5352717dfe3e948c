namespace BreatheLite.Core.Services;

/// <summary>
/// Tracks the app version across restarts, to tell a first run or an upgrade.
/// </summary>
public interface IVersionTrackingService
{
    string CurrentVersion { get; }

    Task<string?> GetPreviousVersionAsync();

    Task<bool> IsFirstRunAsync();

    Task<bool> IsUpgradedAsync();

    Task MarkVersionAsSeenAsync();
}
