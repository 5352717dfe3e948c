/*
 * Reads and stores compliance check records for a device serial in the SQLite database through
 * Entity Framework Core. Each public method creates its own context from the factory and disposes
 * it on return, so no context or tracked entities are shared between calls. Inserts pass the
 * device-side record through Convert, which stamps it with the given serial and a UTC timestamp
 * before it is saved. Every method logs any exception under its own name and rethrows it, leaving
 * handling to the caller.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using XdOnePlusComms.Extensions;
using XdOnePlusComms.Models;

namespace BreatheLite.Infrastructure.Services;

public sealed class ComplianceCheckService : IComplianceCheckService
{
    private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
    private readonly ILogger<ComplianceCheckService> _logger;

    public ComplianceCheckService(ILogger<ComplianceCheckService> logger, IDbContextFactory<SqliteDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
        _logger = logger;
    }
    
    /// <summary>
    /// Returns the checks for one serial whose stored timestamp lies between the two dates, both
    /// ends inclusive, oldest first. The bounds go through ToUniversalTime to match the UTC
    /// timestamps written by Convert: a Utc-kind bound is left as it is, while a Local or
    /// Unspecified one is shifted by the machine's offset.
    /// </summary>
    public async Task<List<ComplianceCheck>> GetAsync(string serialNumber, DateTime startDate, DateTime endDate)
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();

            return await context.ComplianceChecks
                .Where(s => s.Serial == serialNumber && s.Timestamp >= startDate.ToUniversalTime()
                                                 && s.Timestamp <= endDate.ToUniversalTime())
                .OrderBy(o => o.Timestamp)
                .ToListAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ComplianceCheckService.GetAsync");
            throw;
        }
    }
    
    /// <summary>
    /// Returns every check for the serial with no date filter, newest first, whereas the range
    /// overload sorts oldest first.
    /// </summary>
    public async Task<List<ComplianceCheck>> GetAsync(string serialNumber)
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();

            return await context.ComplianceChecks
                .Where(s => s.Serial == serialNumber)
                .OrderByDescending(o => o.Timestamp)
                .ToListAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ComplianceCheckService.GetAsync");
            throw;
        }
    }
    
    /// <summary>
    /// A null check returns false without opening a context. Otherwise the converted record is
    /// added and saved, and true means SaveChangesAsync reported at least one written row.
    /// </summary>
    public async Task<bool> InsertAsync(XdOnePlusComplianceCheck complianceCheck, string serialNumber)
    {
        try
        {
            if (complianceCheck != null)
            {
                using var context = _contextFactory.CreateDbContext();
                
                await context.ComplianceChecks.AddAsync(Convert(complianceCheck, serialNumber));
                return await context.SaveChangesAsync() > 0;
            }

            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ComplianceCheckService.InsertAsync");
            throw;
        }
    }

    /// <summary>
    /// The timestamp is rebuilt from its fields and marked Utc, so any sub-second part is dropped
    /// and the clock values are taken as UTC whatever kind the source had; for example 14:05:09.750
    /// is stored as 14:05:09 UTC.
    /// </summary>
    private ComplianceCheck Convert(XdOnePlusComplianceCheck xdOneComplianceCheck, string serialNumber)
    {
        try
        {
            return new ComplianceCheck
            {
                Serial = serialNumber,
                PmSize = xdOneComplianceCheck.PmSize,
                Timestamp = new DateTime(
                    xdOneComplianceCheck.Timestamp.Year,
                    xdOneComplianceCheck.Timestamp.Month,
                    xdOneComplianceCheck.Timestamp.Day,
                    xdOneComplianceCheck.Timestamp.Hour,
                    xdOneComplianceCheck.Timestamp.Minute,
                    xdOneComplianceCheck.Timestamp.Second,
                    DateTimeKind.Utc),
                Result = xdOneComplianceCheck.Result
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ComplianceCheckService.Convert");
            throw;
        }
    }
}
