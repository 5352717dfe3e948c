/*
 * Stores in-cab test records in SQLite and runs one timed logging session at a time. StartAsync
 * switches the chosen device to Live mode and starts a one-second logging timer. It also starts a
 * countdown timer set to the test's Duration in minutes. Each tick reads a live value, publishes
 * it with the device and test through the message hub, and keeps it in a lock-guarded cache. When
 * the countdown fires, or StopAsync is called directly, the cached readings go to the telemetry
 * service, the test gets its End time and is saved and published, and the device's earlier
 * operating mode is restored.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Easy.MessageHub;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Timers;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace BreatheLite.Infrastructure.Services;

public sealed class InCabTestService : IInCabTestService
{
    /// <summary>
    /// Each data method creates and disposes its own context, so no tracked entities outlive a
    /// call.
    /// </summary>
    private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
    private readonly ITelemetryService _telemetryService;
    private readonly IMessageHub _messageHub;
    private readonly ILogger<InCabTestService> _logger;

    /// <summary>
    /// Set only after the device accepted Live mode; StartAsync refuses to begin a second session
    /// while it is true.
    /// </summary>
    public bool IsLogging { get; private set; }
    private InCabTest? _selectedInCabTest;
    private XdOneDevice? _selectedDevice;
    /// <summary>
    /// Swapped for a new list under _cacheLock whenever a session starts or is saved.
    /// </summary>
    private List<XdOnePlusTelemetry> _telemetryCache = new();
    private readonly object _cacheLock = new();
    /// <summary>
    /// Captured by SetLiveDataModeAsync before switching to Live, and written back by
    /// SetPreviousOperatingModeAsync.
    /// </summary>
    private OperatingMode _previousOperatingMode;

    private readonly System.Timers.Timer _loggingTimer;
    /// <summary>
    /// Both timers raise Elapsed on thread-pool threads, so their handlers can overlap with each
    /// other and with direct StopAsync calls.
    /// </summary>
    private readonly System.Timers.Timer _countdownTimer;

    public InCabTestService(
        ITelemetryService telemetryService,
        IDbContextFactory<SqliteDbContext> contextFactory,
        IMessageHub messageHub,
        ILogger<InCabTestService> logger)
    {
        _telemetryService = telemetryService ?? throw new ArgumentNullException(nameof(telemetryService));
        _contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
        _messageHub = messageHub ?? throw new ArgumentNullException(nameof(messageHub));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // No interval yet; StartAsync sets it from the test's Duration.
        _countdownTimer = new System.Timers.Timer();
        _countdownTimer.Elapsed += CountdownTimerElapsed;

        // Fires every 1000 ms, and each tick takes one live reading.
        _loggingTimer = new System.Timers.Timer(1000);
        _loggingTimer.Elapsed += LoggingTimerElapsed;
    }

    public async Task<List<InCabTest>> GetAsync(string serialNumber)
    {
        try
        {
            using SqliteDbContext context = _contextFactory.CreateDbContext();
            // Sorted by start time and read without tracking, because the results are only
            // displayed or passed on.
            return await context.InCabTests
                .Where(s => s.Serial == serialNumber)
                .OrderBy(o => o.Start)
                .AsNoTracking()
                .ToListAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(InCabTestService) + "." + nameof(GetAsync));
            throw;
        }
    }

    public async Task<InCabTest?> GetAsync(Guid id)
    {
        try
        {
            using SqliteDbContext context = _contextFactory.CreateDbContext();
            return await context.InCabTests
                .FirstOrDefaultAsync(s => s.Id == id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(InCabTestService) + "." + nameof(GetAsync));
            throw;
        }
    }

    public async Task<int> InsertAsync(InCabTest inCabTest)
    {
        try
        {
            using SqliteDbContext context = _contextFactory.CreateDbContext();
            await context.InCabTests.AddAsync(inCabTest);
            // Returns the number of rows written.
            return await context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(InCabTestService) + "." + nameof(InsertAsync));
            throw;
        }
    }

    public async Task<int> UpdateAsync(InCabTest inCabTest)
    {
        try
        {
            using SqliteDbContext context = _contextFactory.CreateDbContext();
            // Update attaches the detached entity and marks it modified, so all of its columns are
            // written.
            context.InCabTests.Update(inCabTest);
            return await context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(InCabTestService) + "." + nameof(UpdateAsync));
            throw;
        }
    }

    public async Task<bool> StartAsync(XdOneDevice? device, InCabTest? inCabTest)
    {
        try
        {
            // A missing device or test, or a session already running, returns false without
            // starting anything.
            if (device is not null && !IsLogging && inCabTest is not null)
            {
                _selectedInCabTest = inCabTest;
                _selectedDevice = device;
                if (await SetLiveDataModeAsync())
                {
                    IsLogging = true;
                    _telemetryCache = new List<XdOnePlusTelemetry>();
                    _loggingTimer.Start();
                    // Duration is in minutes. For example, 5 gives 300000 ms.
                    _countdownTimer.Interval = inCabTest.Duration * 60000;
                    _countdownTimer.Start();
                    return true;
                }
                else
                {
                    IsLogging = false;
                }

            }
            return false;
        }
        catch (Exception ex)
        {
            IsLogging = false;
            _logger.LogError(ex, nameof(InCabTestService) + "." + nameof(StartAsync));
            return false;
        }
    }

    public async Task<bool> StopAsync()
    {
        try
        {
            // Stop the timers
            _loggingTimer.Stop();
            _countdownTimer.Stop();
            IsLogging = false;

            // Waits longer than one 1000 ms logging tick, so a reading already in progress can be
            // added before the cache is taken.
            await Task.Delay(1250);

            // Takes the test and clears the field in one atomic step, so when the countdown and a
            // manual stop overlap, only one of them saves the test.
            InCabTest? selectedInCabTest = Interlocked.Exchange(ref _selectedInCabTest, null);
            if (selectedInCabTest is not null)
            {
                List<XdOnePlusTelemetry> readings;
                lock (_cacheLock)
                {
                    readings = _telemetryCache;
                    // The swap happens under the lock, so a late AddToCache goes into the fresh
                    // list and not into the readings being saved.
                    _telemetryCache = new List<XdOnePlusTelemetry>();
                }

                // bulk insert telemetry
                await _telemetryService.InsertAsync(selectedInCabTest.Serial, readings);
                selectedInCabTest.End = DateTime.UtcNow;
                await UpdateAsync(selectedInCabTest);
                _messageHub.Publish(selectedInCabTest);
            }

            // The earlier mode is restored even when no test was selected.
            return await SetPreviousOperatingModeAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(InCabTestService) + "." + nameof(StopAsync));
            return false;
        }
    }

    private async void CountdownTimerElapsed(object? source, ElapsedEventArgs e)
    {
        // Elapsed handlers are async void; StopAsync catches its own exceptions, so none escape
        // onto the timer thread.
        await StopAsync();
    }

    private async void LoggingTimerElapsed(object? source, ElapsedEventArgs e)
    {
        await GetLiveData();
    }

    private async Task GetLiveData()
    {
        try
        {
            if (_selectedDevice is not null)
            {
                // Clears cached culture data before each reading is taken.
                System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

                AddToCache(await _selectedDevice.GetLiveReadingAsync());
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(InCabTestService) + "." + nameof(GetLiveData));
        }
    }

    private void AddToCache(XdOnePlusTelemetry telemetry)
    {
        try
        {
            // Once StopAsync has cleared the selected test, a late reading throws here and is only
            // logged.
            if (_selectedDevice is null || _selectedInCabTest is null)
            {
                throw new InvalidOperationException("Selected device or in-cab test is null in InCabTestService.AddToCache");
            }

            _messageHub.Publish(new Tuple<XdOneDevice, XdOnePlusTelemetry, InCabTest>(_selectedDevice, telemetry, _selectedInCabTest));

            int duration = _selectedInCabTest.Duration;
            lock (_cacheLock)
            {
                // Keeps only the last Duration minutes of readings. For example, a 10-minute test
                // keeps about 600 one-second readings.
                _telemetryCache.RemoveAll(x => x.Timestamp < DateTime.UtcNow.AddMinutes(-duration));
                _telemetryCache.Add(telemetry);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(InCabTestService) + "." + nameof(AddToCache));
        }
    }

    private async Task<bool> SetLiveDataModeAsync()
    {
        try
        {
            if (_selectedDevice is not null)
            {
                // The current mode is read before Live is written, so StopAsync can put it back.
                _previousOperatingMode = await _selectedDevice.GetOperatingModeAsync();
                _selectedDevice.OperatingMode = OperatingMode.Live;
                return await _selectedDevice.SetOperatingModeAsync();
            }
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(InCabTestService) + "." + nameof(SetLiveDataModeAsync));
            return false;
        }
    }

    private async Task<bool> SetPreviousOperatingModeAsync()
    {
        try
        {
            if (_selectedDevice is not null)
            {
                _selectedDevice.OperatingMode = _previousOperatingMode;
                return await _selectedDevice.SetOperatingModeAsync();
            }
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(InCabTestService) + "." + nameof(SetPreviousOperatingModeAsync));
            return false;
        }
    }
}
