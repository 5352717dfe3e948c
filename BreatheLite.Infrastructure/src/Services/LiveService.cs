/*
 * Polls one selected XdOne device about once a second while logging is on, putting it into live
 * mode at start and restoring its earlier mode at stop. StartAsync initializes comms, reads
 * settings, records the current mode and sets Live, and it starts the timer only if that switch
 * succeeds. Each tick forces Live back on if the device has left it, refreshes settings and
 * fetches a reading. The reading is published with its device on the message hub and appended to a
 * cache trimmed by age. Starting and stopping each publish ConnectedDevicesChanged.
 */
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Easy.MessageHub;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Timers;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;
using Timer = System.Timers.Timer;

namespace BreatheLite.Infrastructure.Services
{
    public sealed class LiveService : ILiveService, IAsyncDisposable
    {
        private readonly IMessageHub _messageHub;
        private readonly ILogger<LiveService> _logger;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Interval of 1000 ms; Elapsed is raised on thread-pool threads, so ticks can overlap
        /// without the guard below.
        /// </summary>
        private readonly Timer _loggingTimer = new(1000.0);
        /// <summary>
        /// Flag for a tick in progress: 1 while GetLiveData runs, 0 otherwise.
        /// </summary>
        private int _tickRunning = 0;
        private XdOneDevice? _selectedDevice = null;
        /// <summary>
        /// Mode that StopAsync restores; it is set at start and replaced by a tick that finds the
        /// device out of Live.
        /// </summary>
        private OperatingMode _previousOperatingMode;

        public bool IsLogging { get; private set; } = false;

        public XdOneDevice? Device => _selectedDevice;

        public XdOnePlusTelemetry LatestReading { get; private set; } = new XdOnePlusTelemetry();

        public List<XdOnePlusTelemetry> TelemetryCache { get; private set; } = new List<XdOnePlusTelemetry>();

        /// <summary>
        /// Minutes a reading stays in TelemetryCache before AddToCache drops it.
        /// </summary>
        private int _cacheExpiryTime = 5;

        public LiveService(IServiceProvider serviceProvider, IMessageHub messageHub,
            ILogger<LiveService> logger)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _messageHub = messageHub ?? throw new ArgumentNullException(nameof(messageHub));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _loggingTimer.Elapsed += LoggingTimerElapsed;
        }

        public async Task<bool> StartAsync(XdOneDevice? device, int cacheExpiry = 5)
        {
            try
            {
                // A null device, or a call while already logging, returns false and changes
                // nothing.
                if (device is not null && !IsLogging)
                {
                    _cacheExpiryTime = cacheExpiry;
                    _selectedDevice = device;
                    _selectedDevice.InitializeComms(_serviceProvider);
                    await _selectedDevice.GetDeviceSettingsAsync();
                    // On a failed switch the timer stays off, but _selectedDevice keeps the device
                    // that was passed in.
                    if (await SetLiveDataModeAsync())
                    {
                        IsLogging = true;
                        // A new list replaces the old one, so a caller holding the previous
                        // reference keeps the previous session's readings.
                        TelemetryCache = new List<XdOnePlusTelemetry>();
                        _loggingTimer.Start();
                        _messageHub.Publish(new Message(MessageType.ConnectedDevicesChanged));
                        return true;
                    }
                    IsLogging = false;
                }
                return false;
            }
            catch (Exception e)
            {
                IsLogging = false;
                _logger.LogError(e, $"{nameof(LiveService)}.{nameof(StartAsync)}");
                return false;
            }
        }

        public async Task<bool> StopAsync()
        {
            try
            {
                _loggingTimer.Stop();
                IsLogging = false;
                // Stopping the timer does not wait for a tick that is already running; the pause
                // comes before the mode is restored and the device cleared. If nothing was
                // started, the restore returns false, yet this still returns true.
                await Task.Delay(500);
                await SetPreviousOperatingModeAsync();
                _selectedDevice = null;
                _messageHub.Publish(new Message(MessageType.ConnectedDevicesChanged));
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(LiveService)}.{nameof(StopAsync)}");
                return false;
            }
        }

        /// <summary>
        /// async void event handler, so GetLiveData catches and logs its own exceptions.
        /// </summary>
        private async void LoggingTimerElapsed(object source, ElapsedEventArgs e)
        {
            // Exchange writes 1 and returns the old value; a 1 means the previous tick is still
            // busy, so this tick is dropped rather than queued.
            if (Interlocked.Exchange(ref _tickRunning, 1) == 1)
            {
                return;
            }
            try
            {
                await GetLiveData();
            }
            finally
            {
                // Clearing in finally keeps an exception from leaving the flag set and blocking
                // every later tick.
                Interlocked.Exchange(ref _tickRunning, 0);
            }
        }

        private async Task<bool> SetLiveDataModeAsync()
        {
            try
            {
                if (_selectedDevice is not null)
                {
                    // The mode is read before Live is written, so StopAsync can put it back.
                    _previousOperatingMode = await _selectedDevice.GetOperatingModeAsync();
                    _selectedDevice!.OperatingMode = OperatingMode.Live;
                    return await _selectedDevice.SetOperatingModeAsync();
                }
                return false;
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(LiveService)}.{nameof(SetLiveDataModeAsync)}");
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
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(LiveService)}.{nameof(SetPreviousOperatingModeAsync)}");
                return false;
            }
        }

        private async Task GetLiveData()
        {
            try
            {
                if (_selectedDevice is not null)
                {
                    // Drops cached culture data so that this tick reads the current system culture
                    // settings.
                    CultureInfo.CurrentCulture.ClearCachedData();
                    OperatingMode operatingMode = await _selectedDevice.GetOperatingModeAsync();

                    // If the device was moved out of Live, the mode it was found in becomes the
                    // one restored at stop, and Live is set again.
                    if (operatingMode != OperatingMode.Live)
                    {
                        _previousOperatingMode = operatingMode;
                        _selectedDevice.OperatingMode = OperatingMode.Live;
                        await _selectedDevice.SetOperatingModeAsync();
                    }
                    await _selectedDevice.GetDeviceSettingsAsync();
                    LatestReading = await _selectedDevice.GetLiveReadingAsync();
                    AddToCache(LatestReading);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(LiveService)}.{nameof(GetLiveData)}");
            }
        }

        private void AddToCache(XdOnePlusTelemetry telemetry)
        {
            try
            {
                if (_selectedDevice is not null)
                {
                    _messageHub.Publish(new Tuple<XdOneDevice, XdOnePlusTelemetry>(_selectedDevice, telemetry));
                    // Drops readings whose Timestamp is older than UtcNow minus the expiry; with 5
                    // minutes at 12:10 UTC, anything before 12:05 goes.
                    TelemetryCache.RemoveAll(x => x.Timestamp < DateTime.UtcNow.AddMinutes(-_cacheExpiryTime));
                    TelemetryCache.Add(telemetry);
                }
                else
                {
                    // Thrown only to reach the catch below, so it is logged and not passed to the
                    // caller.
                    throw new InvalidOperationException($"Selected device is null in {nameof(LiveService)}.{nameof(AddToCache)}");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(LiveService)}.{nameof(AddToCache)}");
            }
        }

        /// <summary>
        /// Stops first, which restores the device mode, then disposes the timer.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await StopAsync();
            _loggingTimer.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
