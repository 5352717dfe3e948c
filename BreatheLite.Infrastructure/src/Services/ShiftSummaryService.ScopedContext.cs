/*
 * Holds a scoped database context and a logger for shift summaries. InsertAsync takes nested
 * per-shift lists of status, particle density, GPS, alarm and event data plus a shift id, but
 * writes nothing.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Microsoft.Extensions.Logging;
using XdOnePlusComms.Models;
using BreatheLite.Infrastructure.Repositories;

namespace BreatheLite.Infrastructure.Services;

public sealed class ShiftSummaryService : IShiftSummaryService
{
    private readonly SqliteDbContext _context;
    private readonly ILogger<ShiftSummaryService> _logger;

    public ShiftSummaryService(ILogger<ShiftSummaryService> logger, SqliteDbContext context)
    {
        _context = context;
        _logger = logger;
    }

    public Task<bool> InsertAsync(List<List<XdOnePlusStatus>> status, List<List<XdOnePlusSgp>> pmDensity,
        List<List<XdOnePlusGpsLocation>> gps, List<List<Alarm>> alarms,
        List<List<XdOnePlusDeviceEvent>> events,
        string shiftId)
    {
        try
        {
            // Callers get an already-completed task with false, the same "nothing inserted" result
            // the other services return.
            return Task.FromResult(false);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ShiftSummaryService.InsertAsync");
            return Task.FromResult(false);
        }
    }
}
