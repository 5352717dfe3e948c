/*
 * Stores and reads particulate telemetry in a SQLite EF Core database, opening a new context from
 * the factory on every call. Inserts first pass the raw device items to the telemetry record
 * service, then map each item to a Telemetry entity and save it. Reads filter by serial number and
 * an inclusive time range and sort by timestamp; they can also scale the twelve PM readings down
 * by MgConversion. Each public method except the constructor logs a failure with the class and
 * method name and then rethrows it.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Models;

namespace BreatheLite.Infrastructure.Services;

public class TelemetryService : ITelemetryService
{
    /// <summary>
    /// Divisor that ConvertToMgUnits applies to every PM reading when the caller asks for
    /// Units.mg_m3.
    /// </summary>
    private const int MgConversion = 1000;
    private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
    private readonly ITelemetryRecordService _telemetryRecordService;
    private readonly ILogger<TelemetryService> _logger;


    public TelemetryService(ILogger<TelemetryService> logger,
        IDbContextFactory<SqliteDbContext> contextFactory,
        ITelemetryRecordService telemetryRecordService)
    {
        _contextFactory = contextFactory;
        _telemetryRecordService = telemetryRecordService;
        _logger = logger;
    }
    
    
    /// <summary>
    /// When utcTime is true, both bounds are compared exactly as given. Otherwise ToUniversalTime
    /// converts them, which treats Unspecified and Local kinds as local time and leaves Utc kinds
    /// unchanged. Both bounds are inclusive.
    /// </summary>
    public async Task<List<Telemetry>?> GetAsync(string serialNumber, DateTime startDate, DateTime endDate, Units units, bool utcTime = false)
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            
            // AsNoTracking detaches the results, so the later in-place unit conversion changes
            // only the returned objects and never the stored rows.
            var telemetries =  utcTime ? await context.Telemetries.Where(s => s.Serial == serialNumber && s.Timestamp >= startDate && s.Timestamp <= endDate).AsNoTracking().OrderBy(o=>o.Timestamp).ToListAsync() : 
                await context.Telemetries.Where(s => s.Serial == serialNumber && s.Timestamp >= startDate.ToUniversalTime() && s.Timestamp <= endDate.ToUniversalTime()).AsNoTracking().OrderBy(o=>o.Timestamp).ToListAsync();
            
            // Conversion only happens for Units.mg_m3. Any other unit returns the stored
            // values unchanged.
            if(telemetries != null && units == Units.mg_m3)
            {
                telemetries = ConvertToMgUnits(telemetries);
            }  
            
            return telemetries;
            
    
        }
        catch (Exception ex)
        {
           // The bare throw keeps the original stack trace after logging.
           _logger.LogError(ex, $"{nameof(TelemetryService)}.{nameof(GetAsync)}");
            throw;
        }
    }

    /// <summary>
    /// Runs one query per serial number and appends the results in the order the serials are given.
    /// Each device's block is sorted by timestamp, but the combined list is not. A duplicated
    /// serial adds its rows twice. Both bounds are always converted with ToUniversalTime.
    /// </summary>
    public async Task<List<Telemetry>?> GetAsync(List<string> serialNumbers, DateTime startDate, DateTime endDate, Units units)
    {
        try
        {
            if(serialNumbers is null || serialNumbers.Count == 0)
            {
                // Thrown inside the try, so the catch below logs it before rethrowing.
                throw new ArgumentException("Please make sure serialNumbers is not null and has a count greater than zero.");
            }
            
            List<Telemetry> telemetries = [];
            
            using var context = _contextFactory.CreateDbContext();
            
            foreach (var serialNumber in serialNumbers)
            {
                var deviceTelemetries = await context.Telemetries.Where(s => s.Serial == serialNumber && s.Timestamp >= startDate.ToUniversalTime() && s.Timestamp <= endDate.ToUniversalTime()).AsNoTracking().OrderBy(o=>o.Timestamp).ToListAsync();
                
                if(deviceTelemetries != null && units == Units.mg_m3)
                {
                    deviceTelemetries = ConvertToMgUnits(deviceTelemetries);
                }
                
                telemetries.AddRange(deviceTelemetries);
            }
            
            return telemetries;
    
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, $"{nameof(TelemetryService)}.{nameof(GetAsync)}");
            throw;
        }
    }

    /// <summary>
    /// The record service is called before the entity is saved. If that call throws, nothing
    /// reaches Telemetries. If the save fails afterwards, the record insert has already happened.
    /// Returns the SaveChangesAsync count, which is normally 1.
    /// </summary>
    public async Task<int> InsertAsync(string serialNumber, XdOnePlusTelemetry item)
    {
        try
        {
            if(string.IsNullOrEmpty(serialNumber) || item == null)
            {
                throw new ArgumentException("The serial number or telemetry item cannot be null.");
            }
       
            // Wraps the single item in a one-element list so the record service sees the same
            // shape as a batch.
            await _telemetryRecordService.InsertAsync(serialNumber, [item]);
            
            using var context = _contextFactory.CreateDbContext();
            await context.Telemetries.AddAsync(new Telemetry(serialNumber, item));
            return await context.SaveChangesAsync();
            
    
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, $"{nameof(TelemetryService)}.{nameof(InsertAsync)}");
            throw;
        }
    }

    /// <summary>
    /// An empty list passes the check: the record service receives it, nothing is added, and the
    /// method returns 0. One Telemetry entity is built per item, and all of them are saved in a
    /// single SaveChangesAsync call.
    /// </summary>
    public async Task<int> InsertAsync(string serialNumber, List<XdOnePlusTelemetry> items)
    {
        try
        {
            if(string.IsNullOrEmpty(serialNumber) || items == null)
            {
                throw new ArgumentException("The serial number or telemetries cannot be null.");
            }
            
            await _telemetryRecordService.InsertAsync(serialNumber, items);
            
            var telemetries = new List<Telemetry>();
            
            foreach (var item in items)
            {
                telemetries.Add(new Telemetry(serialNumber, item));
            }
            
            _logger.LogInformation("Inserting {Count} telemetry items.", telemetries.Count);
            
            using var context = _contextFactory.CreateDbContext();
           
            await context.Telemetries.AddRangeAsync(telemetries);
            return await context.SaveChangesAsync();
            
    
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, $"{nameof(TelemetryService)}.{nameof(InsertAsync)}");
            throw;
        }
    }

    /// <summary>
    /// Builds the entity without touching the database. Both a null telemetry and a null or empty
    /// serial number raise ArgumentNullException, which is logged and rethrown.
    /// </summary>
    public Telemetry Convert(string serialNumber, XdOnePlusTelemetry telemetry)
    {
        try
        {
        
            ArgumentNullException.ThrowIfNull(telemetry);
            
            if(string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentNullException(nameof(serialNumber));
            }
            
            return new Telemetry(serialNumber, telemetry);
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(TelemetryService)}.{nameof(Convert)}");
            throw;

        }
    }

    public async Task<bool> AnyExistsAsync()
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            // Checks the whole table, whatever the serial number, so it is true once any device
            // has stored a row.
            return await context.Telemetries.AnyAsync();
            
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(TelemetryService)}.{nameof(AnyExistsAsync)}");
            throw;

        }
    }

    /// <summary>
    /// Divides the Live, Stel and Twa values of Pm1, Pm25, Pm425 and Pm10 in place and returns the
    /// same list. Calling it twice on the same objects divides twice. A null list yields a new
    /// empty list.
    /// </summary>
    private static List<Telemetry> ConvertToMgUnits(List<Telemetry> telemetries)
    {
        if(telemetries != null)
        {
                foreach (var telemetry in telemetries)
                {
                    telemetry.Pm1Live /= MgConversion;
                    telemetry.Pm1Stel /= MgConversion;
                    telemetry.Pm1Twa /= MgConversion;
                    telemetry.Pm25Live /= MgConversion;
                    telemetry.Pm25Stel /= MgConversion;
                    telemetry.Pm25Twa /= MgConversion;
                    telemetry.Pm425Live /= MgConversion;
                    telemetry.Pm425Stel /= MgConversion;
                    telemetry.Pm425Twa /= MgConversion;
                    telemetry.Pm10Live /= MgConversion;
                    telemetry.Pm10Stel /= MgConversion;
                    telemetry.Pm10Twa /= MgConversion;
                    
                }
                        
                return telemetries;
          
        }
        else return [];
    }
}
