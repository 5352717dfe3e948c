/*
 * Stores alarms built from device events and reads them back for one or more serial numbers within
 * a time window, optionally converting values to mg/m³. Each method creates its own short-lived
 * context from the factory and disposes it on return, so no context is shared between calls.
 * InsertAsync keeps only alarm events, maps each with Generate and saves them in one
 * SaveChangesAsync. Every failure is logged and rethrown.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Models;
using XdOnePlusComms.Interfaces;
using XdOnePlusComms.Enums;
using BreatheLite.Infrastructure.Repositories;

namespace BreatheLite.Infrastructure.Services;

public sealed class AlarmService : IAlarmService
{
    /// <summary>
    /// Stored values are µg/m³ (see Generate), so dividing by this gives mg/m³: 250 µg/m³ becomes
    /// 0.25.
    /// </summary>
    private const int MgConversion = 1000;
    private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
    private readonly ILogger<AlarmService> _logger;

    public AlarmService(
        ILogger<AlarmService> logger, IDbContextFactory<SqliteDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
        _logger = logger;
    }

    public async Task<List<Alarm>> GetAsync(string serialNumber, DateTime startDate, DateTime endDate, Units units)
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            // Both bounds go through ToUniversalTime to match the UTC stored timestamps and are
            // inclusive; results are sorted by start time.
            var alarms = await context.Alarms
                .Where(s => s.Serial == serialNumber
                    && s.StartTimestamp >= startDate.ToUniversalTime()
                    && s.StartTimestamp <= endDate.ToUniversalTime())
                .OrderBy(o => o.StartTimestamp)
                .ToListAsync();

            // The loaded entities are changed in memory only; SaveChangesAsync is never called
            // here, so the database keeps µg/m³.
            if (units == Units.mg_m3)
            {
                foreach (var alarm in alarms)
                {
                    alarm.Units = Units.mg_m3;
                    alarm.Value /= MgConversion;
                }
            }

            return alarms;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AlarmService.GetAllAsync");
            throw;
        }
    }

    public async Task<List<Alarm>> GetAsync(List<string> serialNumbers, PmSizes pmSize, DateTime startDate, DateTime endDate, Units pmUnits)
    {
        try
        {
            // An empty list is rejected here rather than returning an empty result.
            if (serialNumbers == null || serialNumbers.Count == 0)
            {
                throw new ArgumentException("Please make sure serialNumbers is not null and has a count greater than zero.");
            }

            using var context = _contextFactory.CreateDbContext();
            List<Alarm> alarms = [];

            // Runs one query per serial on the same context and appends the results, so the
            // combined list is sorted by time within each serial but grouped in the order the
            // serials were passed: alarms for A, then alarms for B.
            foreach (var serialNumber in serialNumbers)
            {
                var deviceAlarms = await context.Alarms.AsNoTracking()
                    .Where(s => s.Serial == serialNumber
                        && s.PmSize == pmSize
                        && s.StartTimestamp >= startDate.ToUniversalTime()
                        && s.StartTimestamp <= endDate.ToUniversalTime())
                    .OrderBy(o => o.StartTimestamp)
                    .ToListAsync();

                if (deviceAlarms != null)
                {
                    alarms.AddRange(deviceAlarms);
                }
            }

            if (alarms != null && pmUnits == Units.mg_m3)
            {
                foreach (var alarm in alarms)
                {
                    alarm.Units = Units.mg_m3;
                    alarm.Value /= MgConversion;
                }
            }

            return alarms;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AlarmService.GetAsync");
            throw;
        }
    }

    public async Task<bool> InsertAsync(List<XdOnePlusDeviceEvent> deviceEvents, string serialNumber)
    {
        try
        {
            // A null list and an empty serial number both raise ArgumentNullException naming
            // deviceEvents.
            if (deviceEvents == null || string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentNullException(nameof(deviceEvents));
            }

            if (deviceEvents.Count > 0)
            {
                List<Alarm> alarms = [];
                foreach (var deviceEvent in deviceEvents)
                {
                    // Only threshold and flow alarm events become alarms; every other event type
                    // is skipped.
                    if (deviceEvent.Event == EventType.ThresholdAlarmDetected
                        || deviceEvent.Event == EventType.FlowAlarmCreated)
                    {
                        var alarm = Generate(deviceEvent, serialNumber);
                        if (alarm != null)
                        {
                            alarms.Add(alarm);
                        }
                    }
                }

                _logger.LogInformation("Inserting {Count} alarms.", deviceEvents.Count);
                using var context = _contextFactory.CreateDbContext();
                // Returns false when the input is empty or holds no alarm events, and nothing is
                // written.
                if (alarms.Count > 0)
                {
                    await context.Alarms.AddRangeAsync(alarms);
                    await context.SaveChangesAsync();

                    _logger.LogInformation("Inserted {Count} alarms.", deviceEvents.Count);
                    return true;
                }
            }

            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AlarmService.InsertAsync");
            throw;
        }
    }

    private Alarm? Generate(XdOnePlusDeviceEvent deviceEvent, string serialNumber)
    {
        try
        {
            // The timestamp is rebuilt from its components with UTC kind, dropping sub-second
            // precision; start and end are identical. Threshold events become STEL and flow events
            // TWA. A payload value that fails to convert throws, which is logged and rethrown and
            // stops the whole InsertAsync batch.
            return new Alarm
            {
                Serial = serialNumber,
                StartTimestamp = new DateTime(deviceEvent.Timestamp.Year, deviceEvent.Timestamp.Month, deviceEvent.Timestamp.Day, deviceEvent.Timestamp.Hour, deviceEvent.Timestamp.Minute, deviceEvent.Timestamp.Second, DateTimeKind.Utc),
                EndTimestamp = new DateTime(deviceEvent.Timestamp.Year, deviceEvent.Timestamp.Month, deviceEvent.Timestamp.Day, deviceEvent.Timestamp.Hour, deviceEvent.Timestamp.Minute, deviceEvent.Timestamp.Second, DateTimeKind.Utc),
                AlarmType = deviceEvent.Event == EventType.ThresholdAlarmDetected ? AlarmTypes.STEL : AlarmTypes.TWA,
                Threshold = Convert.ToSingle(deviceEvent.Events[EventKeys.Threshold]),
                Value = Convert.ToSingle(deviceEvent.Events[EventKeys.Value]),
                PmSize = (PmSizes)Convert.ToUInt32(deviceEvent.Events[EventKeys.PmSize]),
                Units = Units.µg_m3,
                Latitude = Convert.ToSingle(deviceEvent.Events[EventKeys.Latitude]),
                Longitude = Convert.ToSingle(deviceEvent.Events[EventKeys.Longitude])
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AlarmService.Convert");
            throw;
        }
    }
}
