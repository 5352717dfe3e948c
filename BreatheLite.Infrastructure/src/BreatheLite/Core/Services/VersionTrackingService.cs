using BreatheLite.Core.Models;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BreatheLite.Core.Services;

/// <summary>
/// Service for tracking version information across application restarts.
/// Uses SQLite database for persistent storage.
/// Injected into components that need version tracking.
/// </summary>
public sealed class VersionTrackingService : IVersionTrackingService
{
    private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
    private readonly ILogger<VersionTrackingService> _logger;

    public VersionTrackingService(
        IDbContextFactory<SqliteDbContext> contextFactory,
        ILogger<VersionTrackingService> logger,
        string currentVersion)
    {
        _contextFactory = contextFactory;
        _logger = logger;
        // Fixed for the lifetime of this instance; the registration passes the version once, so it
        // never changes while the app runs.
        CurrentVersion = currentVersion;
    }

    /// <summary>
    /// Gets the current executing version of the application.
    /// </summary>
    public string CurrentVersion { get; private set; }

    /// <summary>
    /// Gets the previous version from the database, if available.
    /// Returns null if this is the first run (no version stored).
    /// </summary>
    public async Task<string?> GetPreviousVersionAsync()
    {
        try
        {
            // A fresh context per call lets this singleton use the database from any thread
            // without sharing tracked state.
            await using var context = await _contextFactory.CreateDbContextAsync();
            // SingleOrDefaultAsync throws if more than one row exists; that error is caught below
            // and reported as no previous version.
            var versionInfo = await context.AppVersionInfo
                .AsNoTracking()
                .SingleOrDefaultAsync();

            return versionInfo?.LastSeenVersion;
        }
        catch (Exception ex)
        {
            // Any database failure is treated like a first run, so callers cannot tell a missing
            // record from an unreadable one.
            _logger.LogError(ex, "Failed to retrieve previous version from database");
            return null;
        }
    }

    /// <summary>
    /// Checks if this is the first run of the application (no previous version recorded).
    /// </summary>
    public async Task<bool> IsFirstRunAsync()
    {
        var previousVersion = await GetPreviousVersionAsync();
        // An empty stored version counts as a first run, the same as no row at all.
        return string.IsNullOrEmpty(previousVersion);
    }

    /// <summary>
    /// Checks if the application version has changed since the last run.
    /// Returns false if this is the first run (no previous version stored).
    /// </summary>
    public async Task<bool> IsUpgradedAsync()
    {
        var previousVersion = await GetPreviousVersionAsync();
        // With nothing stored there is nothing to compare against, so a first run is never
        // reported as an upgrade.
        if (string.IsNullOrEmpty(previousVersion))
        {
            return false;
        }

        // Any difference counts, including a downgrade; only letter case is ignored, so "1.2.0-RC"
        // and "1.2.0-rc" match.
        var isUpgraded = !CurrentVersion.Equals(previousVersion, StringComparison.OrdinalIgnoreCase);
        
        if (isUpgraded)
        {
            _logger.LogInformation(
                "Application upgraded from version {PreviousVersion} to {CurrentVersion}",
                previousVersion,
                CurrentVersion);
        }

        return isUpgraded;
    }

    /// <summary>
    /// Marks the current version as having been seen.
    /// Updates the database with the current version and timestamp.
    /// Should be called after handling any upgrade logic.
    /// </summary>
    public async Task MarkVersionAsSeenAsync()
    {
        try
        {
            await using var context = await _contextFactory.CreateDbContextAsync();
            // Tracked query, because the existing row is modified and saved below.
            var versionInfo = await context.AppVersionInfo.SingleOrDefaultAsync();

            var now = DateTime.UtcNow;

            if (versionInfo == null)
            {
                // FirstRunAt is set only when the row is created and never changed afterwards.
                versionInfo = new AppVersionInfo
                {
                    LastSeenVersion = CurrentVersion,
                    LastSeenAt = now,
                    FirstRunAt = now
                };
                context.AppVersionInfo.Add(versionInfo);
                _logger.LogInformation("Recording first run with version {Version}", CurrentVersion);
            }
            else
            {
                var oldVersion = versionInfo.LastSeenVersion;
                versionInfo.LastSeenVersion = CurrentVersion;
                versionInfo.LastSeenAt = now;
                _logger.LogInformation(
                    "Updating version record from {OldVersion} to {NewVersion}",
                    oldVersion,
                    CurrentVersion);
            }

            await context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to mark version {Version} as seen", CurrentVersion);
            // Rethrown so a caller does not believe the version was recorded when it was not.
            throw;
        }
    }
}
