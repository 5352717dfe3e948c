/*
 * Stores and reads per-device audit records, each holding a parameter with its original and new
 * value, in SQLite. InsertAsync keeps only device events of type Audit, turns each into an Audit
 * stamped with the given serial, and saves them in one batch. GetAllAsync returns a serial's
 * records oldest first, and GetAsync returns one record inside an inclusive time window. Every
 * method logs and rethrows its errors.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using XdOnePlusComms.Models;
using System;

namespace BreatheLite.Infrastructure.Services;

public sealed class AuditService : IAuditService
{
    private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
    private readonly ILogger<AuditService> _logger;

    public AuditService(ILogger<AuditService> logger, IDbContextFactory<SqliteDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
        _logger = logger;
    }

    public async Task<List<Audit>> GetAllAsync(string serialNumber)
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            // An unknown serial yields an empty list rather than null.
            return await context.Audits
                .Where(s => s.Serial == serialNumber)
                .OrderBy(o => o.Timestamp)
                .ToListAsync();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AuditService.GetAllAsync");
            throw;
        }
    }
    
    public async Task<Audit> GetAsync(string serialNumber, DateTime startDate, DateTime endDate)
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            // Both bounds are inclusive; the query has no ordering, so which of several matches
            // comes back is not fixed, and null is returned when none match.
            return await context.Audits
                .FirstOrDefaultAsync(s => s.Serial == serialNumber &&
                                        s.Timestamp >= startDate &&
                                        s.Timestamp <= endDate);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AuditService.GetAsync");
            throw;
        }
    }


    public async Task<bool> InsertAsync(List<XdOnePlusDeviceEvent> deviceEvents, string serialNumber)
    {
        try
        {
            // A null or empty serial also throws ArgumentNullException, though it names
            // deviceEvents; the catch logs it and rethrows.
            if (deviceEvents == null || string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentNullException(nameof(deviceEvents));
            }

            if (deviceEvents.Count > 0)
            {
                var audits = new List<Audit>();
                foreach (var deviceEvent in deviceEvents)
                {
                    // Only Audit entries become audits; other event types are skipped.
                    if (deviceEvent.Event == Jalmebex.Particulates.Enums.EventType.Audit)
                    {
                        var audit = Convert(deviceEvent, serialNumber);
                        // Convert either returns an object or throws, so one malformed event
                        // aborts the whole batch before anything is saved.
                        if (audit is not null)
                        {
                            audits.Add(audit);
                        }
                    }
                }

                if (audits.Count > 0)
                {
                    using var context = _contextFactory.CreateDbContext();
                    // All audits go through one context and one SaveChangesAsync, so they are
                    // written together.
                    await context.Audits.AddRangeAsync(audits);
                    return (await context.SaveChangesAsync()) > 0;
                }
            }

            // False when the list is empty or holds no Audit events.
            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AuditService.InsertAsync");
            throw;
        }
    }
    
    private Audit Convert(XdOnePlusDeviceEvent deviceEvent, string serialNumber)
    {
        try
        {
            return new Audit
            {
                Serial = serialNumber,
                Timestamp = new DateTime(deviceEvent.Timestamp.Year,
                    deviceEvent.Timestamp.Month,
                    deviceEvent.Timestamp.Day,
                    deviceEvent.Timestamp.Hour,
                    deviceEvent.Timestamp.Minute,
                    deviceEvent.Timestamp.Second,
                    DateTimeKind.Utc),
                Parameter = System.Convert.ToUInt32(deviceEvent.Events[XdOnePlusComms.Enums.EventKeys.Parameter]),
                Original = System.Convert.ToUInt32(deviceEvent.Events[XdOnePlusComms.Enums.EventKeys.Original]),
                New = System.Convert.ToUInt32(deviceEvent.Events[XdOnePlusComms.Enums.EventKeys.New])
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AuditService.Convert");
            throw;
        }
    }
}
