/*
 * Stores and reads device events for one or more serials in the SQLite database through Entity
 * Framework Core. Reads filter by serial and by an inclusive date window converted to UTC, and
 * return events oldest first. InsertAsync turns each device-side event into a DeviceEvent through
 * ConvertToDeviceEvent, which takes the result and error entries from the event's dictionary. It
 * then saves the whole batch in one SaveChangesAsync call. Each method opens its own context from
 * the factory and logs and rethrows any exception.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace BreatheLite.Infrastructure.Services;

public sealed class DeviceEventService : IDeviceEventService
{
    private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
    private readonly ILogger<DeviceEventService> _logger;

    public DeviceEventService(ILogger<DeviceEventService> logger, IDbContextFactory<SqliteDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
        _logger = logger;
    }

    public async Task<List<DeviceEvent>> GetAsync(string serialNumber, DateTime startDate, DateTime endDate)
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();

            return await context.Events
                .Where(s => s.Serial == serialNumber && s.Timestamp >= startDate.ToUniversalTime()
                                                 && s.Timestamp <= endDate.ToUniversalTime())
                .OrderBy(o => o.Timestamp)
                .ToListAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "DeviceEventService.GetAsync");
            throw;
        }
    }
    
    /// <summary>
    /// A null or empty list throws ArgumentException, which is logged and rethrown. One context
    /// runs a separate query per serial, and the results are joined in list order, so events are
    /// sorted within each serial but not across serials; a serial listed twice returns its events
    /// twice.
    /// </summary>
    public async Task<List<DeviceEvent>> GetAsync(List<string> serialNumbers, DateTime startDate, DateTime endDate)
    {
        try
        {
            if (serialNumbers is null || serialNumbers.Count == 0)
            {
                throw new ArgumentException($"Please make sure {nameof(serialNumbers)} is not null and has a count greater than zero.");
            }

            List<DeviceEvent> events = new();
            
            using var context = _contextFactory.CreateDbContext();

            foreach (string serialNumber in serialNumbers)
            {
                events.AddRange(await context.Events
                    .Where(s => s.Serial == serialNumber && s.Timestamp >= startDate.ToUniversalTime()
                                                     && s.Timestamp <= endDate.ToUniversalTime())
                    .OrderBy(o => o.Timestamp)
                    .ToListAsync());
            }
            
            return events;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "DeviceEventService.GetAsync");
            throw;
        }
    }
    
    public async Task<bool> InsertAsync(List<XdOnePlusDeviceEvent> deviceEvents, string serialNumber)
    {
        try
        {
            // A null list or a null or empty serial throws NullReferenceException, which is logged
            // and rethrown like any other failure. An empty list returns false without touching
            // the database.
            if(deviceEvents is null || string.IsNullOrEmpty(serialNumber)) throw new NullReferenceException();
            
            if (deviceEvents.Count > 0)
            {
                List<DeviceEvent> convertedDeviceEvents = [];
                
                foreach (var deviceEvent in deviceEvents)
                {
                    DeviceEvent? convertedEvent = ConvertToDeviceEvent(deviceEvent, serialNumber);
        
                    if (convertedEvent is not null)
                    {
                        convertedDeviceEvents.Add(convertedEvent);
                    }
                }
                
                _logger.LogInformation("Inserting {Count} events.", deviceEvents.Count);
                
                // All converted events are saved in one SaveChangesAsync call, so the batch is
                // written together or not at all; true is returned once the save completes.
                if (convertedDeviceEvents.Count > 0)
                {
                    using var context = _contextFactory.CreateDbContext();

                    await context.Events.AddRangeAsync(convertedDeviceEvents);
                    await context.SaveChangesAsync();
                    
                    _logger.LogInformation("Inserted {Count} events.", deviceEvents.Count);

                    return true;
                }
            }

            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "DeviceEventService.InsertAsync");
            throw;
        }
    }

    /// <summary>
    /// The timestamp is rebuilt to whole seconds and marked Utc without conversion, so 14:05:09.750
    /// becomes 14:05:09 UTC. The Result entry is read with GetValueOrDefault, so a missing key does
    /// not throw.
    /// </summary>
    private DeviceEvent ConvertToDeviceEvent(XdOnePlusDeviceEvent deviceEvent, string serialNumber)
    {
        try
        {
            DeviceEvent storedEvent = new()
            {
                EventType = deviceEvent.Event,
                Serial = serialNumber,
                Timestamp = new DateTime(
                    deviceEvent.Timestamp.Year,
                    deviceEvent.Timestamp.Month,
                    deviceEvent.Timestamp.Day,
                    deviceEvent.Timestamp.Hour,
                    deviceEvent.Timestamp.Minute,
                    deviceEvent.Timestamp.Second,
                    DateTimeKind.Utc),
                Result = Convert.ToString(deviceEvent.Events.GetValueOrDefault(EventKeys.Result))
            };
            
            // A missing Error entry is stored as an empty string rather than left unset.
            if (deviceEvent.Events.TryGetValue(EventKeys.Error, out var error))
            {
                storedEvent.Error = Convert.ToString(error);
            }
            else
            {
                storedEvent.Error = string.Empty;
            }
            
            return storedEvent;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "DeviceEventService.ConvertToDeviceEvent");
            throw;
        }
    }
}
