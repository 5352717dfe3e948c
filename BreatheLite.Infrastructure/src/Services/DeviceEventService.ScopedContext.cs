using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using XdOnePlusComms.Models;
using BreatheLite.Infrastructure.Repositories;

namespace BreatheLite.Infrastructure.Services;

public sealed class DeviceEventService : IDeviceEventService
{
    /// <summary>
    /// Uses the injected scoped context, so calls within one scope share its tracked entities.
    /// </summary>
    private readonly SqliteDbContext _context;
    private readonly ILogger<DeviceEventService> _logger;

    public DeviceEventService(SqliteDbContext context, ILogger<DeviceEventService> logger)
    {
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Insert device event into repository.
    /// </summary>
    /// <param name="deviceEvents">list of device events to insert</param>
    /// <param name="serialNumber">device serial number</param>
    /// <returns>true if devices inserted successfully</returns>
    public async Task<bool> InsertAsync(List<XdOnePlusDeviceEvent> deviceEvents, string serialNumber)
    {
        try
        {
            // Null or empty input, or a missing serial, returns false and writes nothing.
            if (deviceEvents != null && deviceEvents.Count > 0 && !string.IsNullOrEmpty(serialNumber))
            {
                foreach (var deviceEvent in deviceEvents)
                {
                    DeviceEvent device = new()
                    {
                        Serial = serialNumber,
                        Timestamp = deviceEvent.Timestamp.ToUniversalTime().DateTime,
                        EventType = deviceEvent.Event
                    };

                    _context.Events.Add(device);
                }

                // All events are saved together in one call, so a failure saves none of this
                // batch.
                await _context.SaveChangesAsync();
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "DeviceEventService.InsertAsync");
            throw;
        }
    }

    /// <summary>
    /// Get device events from repository.
    /// </summary>
    /// <param name="serialNumber">device serial number</param>
    /// <param name="startDate">start date to get</param>
    /// <param name="endDate">end date to get</param>
    /// <returns>list of device events</returns>
    public async Task<List<DeviceEvent>> GetAsync(string serialNumber, DateTime startDate, DateTime endDate)
    {
        try
        {
            // Both bounds are inclusive and converted to UTC to match the stored timestamps.
            return await _context.Events
                .Where(s => s.Serial == serialNumber && s.Timestamp >= startDate.ToUniversalTime() && s.Timestamp <= endDate.ToUniversalTime())
                .OrderEvents()
                .ToListAsync();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "DeviceEventService.GetAsync");
            throw;
        }
    }
}
