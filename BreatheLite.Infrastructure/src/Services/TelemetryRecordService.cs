/*
 * Keeps a per-device index of the days that have telemetry, one row per serial number and (UTC
 * date, local date) pair. InsertAsync adds pairs taken from incoming readings and skips any pair
 * already stored by probing with CheckIfExistsAsync. IndexAllTelemetryRecordsAsync empties the
 * index through DeleteAllAsync, then rebuilds it from the stored devices and telemetry. The
 * GetAsync overloads read one device's rows, newest local date first, and every method creates and
 * disposes its own context from the factory, logging and rethrowing any exception.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using XdOnePlusComms.Models;

namespace BreatheLite.Infrastructure.Services;

public sealed class TelemetryRecordService : ITelemetryRecordService
{
    private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
    private readonly ILogger<TelemetryRecordService> _logger;

    public TelemetryRecordService(ILogger<TelemetryRecordService> logger, IDbContextFactory<SqliteDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
        _logger = logger;
    }

    /// <summary>
    /// Matches all three fields by exact DateTime equality, so a pair is found only if both stored
    /// values are identical, time of day included; each call opens a fresh context.
    /// </summary>
    public async Task<bool> CheckIfExistsAsync(string serialNumber, DateTime utcDate, DateTime localDate)
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            return await context.TelemetryRecords
                .AnyAsync(r => r.SerialNo == serialNumber &&
                               r.UtcDate == utcDate &&
                               r.LocalDate == localDate);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "TelemetryRecordService.CheckIfExistsAsync");
            throw;
        }
    }

    public async Task<int> InsertAsync(string serialNumber, List<XdOnePlusTelemetry> items)
    {
        try
        {
            // Each reading gives its UTC calendar day and the day it falls on in local time, and
            // DistinctBy collapses repeats so each pair is probed once. Example at UTC+10:
            // readings at 10:00Z and 20:00Z on one UTC day fall at 20:00 that local day and 06:00
            // the next, giving two pairs with the same UtcDate. An empty list yields no pairs, and
            // the method returns 0 without writing.
            var dates = items
                .Select(t => new { UtcDate = t.Timestamp.Date, LocalDate = t.Timestamp.ToLocalTime().Date })
                .DistinctBy(d => new { d.UtcDate, d.LocalDate })
                .ToList();

            var recordsToAdd = new List<TelemetryRecord>();
            foreach (var item in dates)
            {
                // One database round trip per distinct pair, each in its own context.
                if (!await CheckIfExistsAsync(serialNumber, item.UtcDate, item.LocalDate))
                {
                    recordsToAdd.Add(new TelemetryRecord
                    {
                        SerialNo = serialNumber,
                        UtcDate = item.UtcDate,
                        LocalDate = item.LocalDate
                    });
                }
            }

            // The count returned is the number of rows written, which equals the records added
            // because this context tracks nothing else.
            if (recordsToAdd.Count > 0)
            {
                using var context = _contextFactory.CreateDbContext();
                await context.TelemetryRecords.AddRangeAsync(recordsToAdd);
                return await context.SaveChangesAsync();
            }

            return 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "TelemetryRecordService.AddAsync");
            throw;
        }
    }

    public async Task<List<TelemetryRecord>> GetAsync(string serialNumber)
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            // Records with the same LocalDate, one local day reached from two UTC days, come back
            // in no defined order relative to each other.
            return await context.TelemetryRecords
                .Where(r => r.SerialNo == serialNumber)
                .OrderByDescending(r => r.LocalDate)
                .ToListAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "TelemetryRecordService.GetAsync");
            throw;
        }
    }

    public async Task<List<TelemetryRecord>> GetAsync(string serialNumber, int maxRecords)
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            // Take is applied after the descending sort, so maxRecords keeps only the most recent
            // local dates.
            return await context.TelemetryRecords
                .Where(r => r.SerialNo == serialNumber)
                .OrderByDescending(r => r.LocalDate)
                .Take(maxRecords)
                .ToListAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "TelemetryRecordService.GetAsync");
            throw;
        }
    }

    public async Task<int> IndexAllTelemetryRecordsAsync()
    {
        try
        {
            // The delete is saved in its own context before the rebuild starts, so the rebuild
            // begins from an empty index.
            await this.DeleteAllAsync();

            using var context = _contextFactory.CreateDbContext();

            // Gives one serial per device; the loop below adds every device's records to this
            // single context and saves them together at the end.
            var serialNumbers = await context.Devices
                .Select(t => t.Serial)
                .Distinct()
                .ToListAsync();

            int totalRecordsAdded = 0;

            // Inside the loop, each timestamp is marked as UTC before ToLocalTime, so the
            // conversion always starts from UTC whatever Kind the values were read with.
            foreach (string serialNumber in serialNumbers)
            {
                // Materialize minimal projection first to avoid EF translation issues with DateTime.Kind.
                var telemetryDays = await context.Telemetries
                    .Where(t => t.Serial == serialNumber)
                    .GroupBy(t => t.Timestamp.Date)
                    .Select(g => new { UtcDate = g.Key, FirstTimestamp = g.Min(t => t.Timestamp), LastTimestamp = g.Max(t => t.Timestamp) })
                    .ToListAsync();

                // The local dates are taken from the earliest and latest readings of each UTC day,
                // so a UTC day whose readings cross a local midnight yields both local dates, as
                // InsertAsync would. Example: at UTC+10, readings at 13:00Z and 15:00Z on the same
                // UTC day map to two local dates, and both are kept.
                var uniqueTelemetryDays = telemetryDays
                    .SelectMany(g => new[] { g.FirstTimestamp, g.LastTimestamp }.Select(ts => new
                    {
                        g.UtcDate,
                        LocalDate = DateTime.SpecifyKind(ts, DateTimeKind.Utc).ToLocalTime().Date
                    }))
                    .DistinctBy(d => new { d.UtcDate, d.LocalDate })
                    .ToList();

                // Anonymous types with the same property names and types compare by value, so the
                // Contains check below matches on both dates together.
                var existingRecords = (await context.TelemetryRecords
                    .Where(r => r.SerialNo == serialNumber)
                    .Select(r => new { r.UtcDate, r.LocalDate })
                    .ToListAsync())
                    .ToHashSet();

                var newRecords = uniqueTelemetryDays
                    .Where(d => !existingRecords.Contains(new { d.UtcDate, d.LocalDate }))
                    .Select(d => new TelemetryRecord
                    {
                        SerialNo = serialNumber,
                        UtcDate = d.UtcDate,
                        LocalDate = d.LocalDate
                    })
                    .ToList();

                if (newRecords.Count > 0)
                {
                    await context.TelemetryRecords.AddRangeAsync(newRecords);
                    // The total counts entities queued rather than the result of SaveChangesAsync.
                    totalRecordsAdded += newRecords.Count;
                    _logger.LogInformation("Created {Count} telemetry records for device {SerialNumber}", newRecords.Count, serialNumber);
                }
            }

            // If no device yields a new pair, nothing is saved and 0 is returned.
            if (totalRecordsAdded > 0)
            {
                await context.SaveChangesAsync();
                _logger.LogInformation("Backfilled telemetry records: {TotalCount} new records created across {DeviceCount} devices", totalRecordsAdded, serialNumbers.Count);
            }

            return totalRecordsAdded;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "TelemetryRecordService.BackfillTelemetryRecordsAsync failed");
            throw;
        }
    }


    /// <summary>
    /// Deletes all telemetry records from the database.
    /// </summary>
    private async Task DeleteAllAsync()
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            // RemoveRange enumerates the DbSet, loading every record into the context and marking
            // it deleted, so SaveChangesAsync removes the rows one entity at a time.
            context.TelemetryRecords.RemoveRange(context.TelemetryRecords);
            await context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "TelemetryRecordService.DeleteAllAsync");
            throw;
        }
    }
}
