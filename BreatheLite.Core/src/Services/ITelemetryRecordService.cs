/*
 * Declares the per-day telemetry index: a check for one device and day, inserts of downloaded
 * readings, reads with or without a record cap, and a full reindex.
 */
using BreatheLite.Core.Models;
using XdOnePlusComms.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Keeps the per-day index of stored telemetry.
/// </summary>
public interface ITelemetryRecordService
{
    /// <summary>
    /// The day is passed twice, once in UTC and once in local time.
    /// </summary>
    Task<bool> CheckIfExistsAsync(string serialNumber, DateTime utcDate, DateTime localDate);

    Task<int> InsertAsync(string serialNumber, List<XdOnePlusTelemetry> items);

    Task<List<TelemetryRecord>> GetAsync(string serialNumber);

    Task<List<TelemetryRecord>> GetAsync(string serialNumber, int maxRecords);

    Task<int> IndexAllTelemetryRecordsAsync();
}
