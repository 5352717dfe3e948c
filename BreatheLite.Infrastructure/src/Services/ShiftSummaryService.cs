/*
 * Stores shift summaries received from a device under its serial number and reads them back for a
 * date range. Each call creates its own SqliteDbContext. Failures are logged and rethrown. On
 * read, the exposure fields can be scaled from ug/m3 to mg/m3. Scaling changes only the returned
 * untracked objects, never the stored rows.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Models;

namespace BreatheLite.Infrastructure.Services
{
    public class ShiftSummaryService : IShiftSummaryService
    {
        /// <summary>
        /// Divisor from ug/m3 to mg/m3.
        /// </summary>
        private const int MgConversion = 1000;
        private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
        private readonly ILogger<ShiftSummaryService> _logger;

        public ShiftSummaryService(ILogger<ShiftSummaryService> logger, IDbContextFactory<SqliteDbContext> contextFactory)
        {
            _contextFactory = contextFactory;
            _logger = logger;
        }

        public async Task<List<ShiftSummary>?> GetAsync(string serialNumber,
            DateTime startDate, DateTime endDate, Units units, bool utcTime = false)
        {
            try
            {
                using var context = _contextFactory.CreateDbContext();

                // With utcTime true, both dates are compared as given; otherwise each is converted
                // with ToUniversalTime, which treats an Unspecified kind as local time. Both ends
                // are inclusive, only StartTime is tested, and results come back in ascending
                // StartTime order.
                List<ShiftSummary>? shiftSummaries = utcTime
                    ? await context.ShiftSummaries.AsNoTracking().Where(s => s.Serial == serialNumber
                        && s.StartTime >= startDate && s.StartTime <= endDate).OrderBy(o => o.StartTime).ToListAsync()
                    : await context.ShiftSummaries.AsNoTracking().Where(s => s.Serial == serialNumber
                        && s.StartTime >= startDate.ToUniversalTime() && s.StartTime <= endDate.ToUniversalTime())
                        .OrderBy(o => o.StartTime).ToListAsync();

                // ToListAsync yields a list, empty when nothing matches. For any unit other than
                // mg_m3, the values are returned as stored.
                if (shiftSummaries is not null && units == Units.mg_m3)
                {
                    // Convert exposure readings from ug/m3 to mg/m3
                    foreach (var item in shiftSummaries)
                    {
                        item.Pm1Stel = item.Pm1Stel / MgConversion;
                        item.Pm1Twa = item.Pm1Twa / MgConversion;
                        item.Pm25Stel = item.Pm25Stel / MgConversion;
                        item.Pm25Twa = item.Pm25Twa / MgConversion;
                        item.Pm425Stel = item.Pm425Stel / MgConversion;
                        item.Pm425Twa = item.Pm425Twa / MgConversion;
                        item.Pm10Stel = item.Pm10Stel / MgConversion;
                        item.Pm10Twa = item.Pm10Twa / MgConversion;
                    }
                }

                return shiftSummaries;
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(GetAsync)}");
                throw;
            }
        }

        public async Task<int> InsertAsync(string serialNumber, XdOnePlusShiftSummary item)
        {
            try
            {
                // This exception is caught below, logged and rethrown to the caller as-is.
                if (string.IsNullOrEmpty(serialNumber) || item is null)
                {
                    throw new ArgumentException($"The serial number or shift summary item cannot be null.");
                }

                using var context = _contextFactory.CreateDbContext();
                // The ShiftSummary constructor maps the device record together with the serial
                // into a stored row.
                await context.ShiftSummaries.AddAsync(new(serialNumber, item));
                return await context.SaveChangesAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(InsertAsync)}");
                throw;
            }
        }

        public async Task<int> InsertAsync(string serialNumber, List<XdOnePlusShiftSummary> items)
        {
            try
            {
                // An empty list passes this check, adds nothing and returns 0 from
                // SaveChangesAsync.
                if (string.IsNullOrEmpty(serialNumber) || items is null)
                {
                    throw new ArgumentException($"The serial number or shift summaries cannot be null.");
                }
                
                // Every item is mapped before the context is created, so the whole batch is
                // written by the one SaveChangesAsync call.
                List<ShiftSummary> shiftSummaries = new();
                foreach (XdOnePlusShiftSummary item in items)
                {
                    shiftSummaries.Add(new(serialNumber, item));
                }
                
                _logger.LogInformation("Inserting {Count} shift summaries.", items.Count);
                using var context = _contextFactory.CreateDbContext();
                await context.ShiftSummaries.AddRangeAsync(shiftSummaries);
                return await context.SaveChangesAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(InsertAsync)}");
                throw;
            }
        }
    }
}
