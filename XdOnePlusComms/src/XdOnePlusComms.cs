/*
 * Implements the public device interface on top of the single exchange in SendAsync. Each call
 * builds a command through the command service and sends it with GetTimeout for reads or
 * SetTimeout for most writes. If a reply frame arrived, it decodes _receivedData through the
 * matching telemetry, event, alarm, settings, shift-summary or compliance service. Write commands
 * report success only when the reply's status byte is Ack, and reads fall back to a fixed default
 * when no reply arrives. Most methods log and rethrow exceptions, while Open, Close, GetComPorts
 * and the Get…Async download methods return false, an empty list or Status.Error. Every call
 * shares one receive buffer, cookie and timer, so calls must not overlap.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Timer = System.Timers.Timer;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Interfaces;
using XdOnePlusComms.Models;

namespace XdOnePlusComms;

public sealed partial class XdOnePlusComms : IXdOnePlusComms
{
    /// <summary>
    /// Counts at or above this value (4,000,000,000) are refused as Error by the download entry
    /// points rather than looped over.
    /// </summary>
    internal const uint MaxDownloadValue = 4000000000u;
    /// <summary>
    /// ProcessIncomingData waits until at least this many bytes are buffered before it scans for a
    /// frame.
    /// </summary>
    internal const int MinimumPacketSize = 6;
    /// <summary>
    /// The number of send-and-wait attempts SendAsync makes before it logs and gives up.
    /// </summary>
    internal const int MaxRetries = 5;
    internal const int MinimumCommandSize = 4;
    /// <summary>
    /// Reply wait in milliseconds for reads and a few short writes. SetTimeout, at 1250 ms, serves
    /// most setting writes, and ClearMemoryAsync uses 1000 ms.
    /// </summary>
    private const int GetTimeout = 350;
    private const int SetTimeout = 1250;
    /// <summary>
    /// The start byte that ProcessIncomingData looks for at the head of each reply frame.
    /// </summary>
    private const byte StartCommand = 0xAA;
    /// <summary>
    /// Index of the byte that SendAsync copies from each command and that a reply must echo at the
    /// same index.
    /// </summary>
    private const int MagicCookiePosition = 2;
    /// <summary>
    /// Index of the reply's status byte, which GetAck compares with CommsStatus.Ack.
    /// </summary>
    private const int AckPosition = 4;

    /// <summary>
    /// These events carry the 1-based record number of the current pass. The alarms event is offset
    /// by the STEL count during TWA downloads.
    /// </summary>
    public event EventHandler<uint>? TelemetryDownloadProgress;
    public event EventHandler<uint>? AlarmsDownloadProgress;
    public event EventHandler<uint>? EventsDownloadProgress;
    public event EventHandler<uint>? ShiftSummariesDownloadProgress;
    private readonly Guid _id = Guid.NewGuid();
    /// <summary>
    /// Holds bytes received but not yet consumed as a frame. Reset replaces it with an empty list
    /// before every send attempt.
    /// </summary>
    private List<byte> _receiveBuffer = new(150);
    /// <summary>
    /// The last frame that passed the start-byte, cookie and CRC checks. Decoders read it right
    /// after a successful SendAsync. A failed send leaves the older frame in place.
    /// </summary>
    private byte[] _receivedData = [];
    /// <summary>
    /// The cookie byte expected in the current reply, copied from the outgoing command by
    /// SendAsync.
    /// </summary>
    internal byte _magicCookie = 0;

    // States
    private bool _dataReceived;
    /// <summary>
    /// _timeout and _dataReceived are written by the timer and comms handlers and polled by
    /// TaskCompletionAsync.
    /// </summary>
    private bool _timeout;
    /// <summary>
    /// Created once in the constructor with no interval of its own; TaskCompletionAsync sets the
    /// interval before each start.
    /// </summary>
    private readonly Timer _timeoutTimer;

    // Services
    private readonly IComms _comms;
    private readonly ICrcService _crcService;
    private readonly ILogger<XdOnePlusComms> _logger;
    private readonly IMagicCookieService _magicCookieService;
    private readonly IXdOnePlusCommandService _xdOnePlusCommandService;
    private readonly IXdOnePlusTelemetryService _telemetryService;
    private readonly IXdOnePlusEventService _eventService;
    private readonly IXdOnePlusComplianceCheckService _xdOnePlusComplianceCheckService;
    private readonly IXdOnePlusAlarmService _alarmService;
    private readonly IXdOnePlusSettingsService _deviceSettingsService;
    private readonly IXdOnePlusShiftSummaryService _shiftSummaryService;

    public XdOnePlusComms(IComms comms, 
        ICrcService crcService, 
        IMagicCookieService magicCookieService,
        IXdOnePlusCommandService xdOnePlusCommandService, 
        IXdOnePlusTelemetryService telemetryService,
        IXdOnePlusEventService eventService, 
        IXdOnePlusComplianceCheckService xdOnePlusComplianceCheckService,
        IXdOnePlusAlarmService alarmService,
        IXdOnePlusSettingsService deviceSettingsService,
        IXdOnePlusShiftSummaryService shiftSummaryService,
        ILogger<XdOnePlusComms> logger
    )
    {
        // Every dependency is required. A null one throws before the DataReceived subscription
        // below is made, so a failed construction leaves no handler attached to the comms layer.
        _comms = comms ?? throw new ArgumentNullException(nameof(comms));
        _crcService = crcService ?? throw new ArgumentNullException(nameof(_crcService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _magicCookieService = magicCookieService ?? throw new ArgumentNullException(nameof(magicCookieService));
        _xdOnePlusCommandService = xdOnePlusCommandService ?? throw new ArgumentNullException(nameof(xdOnePlusCommandService));
        _telemetryService = telemetryService ?? throw new ArgumentNullException(nameof(telemetryService));
        _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
        _xdOnePlusComplianceCheckService = xdOnePlusComplianceCheckService ?? throw new ArgumentNullException(nameof(xdOnePlusComplianceCheckService));
        _alarmService = alarmService ?? throw new ArgumentNullException(nameof(alarmService));
        _deviceSettingsService = deviceSettingsService ?? throw new ArgumentNullException(nameof(deviceSettingsService));
        _shiftSummaryService = shiftSummaryService ?? throw new ArgumentNullException(nameof(shiftSummaryService));
        
        // Subscribe to the data received events
        _comms.DataReceived += Comms_DataReceived;

        // Initialize
        _receiveBuffer = [];
        // Reset replaces _receiveBuffer again, so the assignment above it is overwritten.
        Reset();
        // No frame has been received yet, so a decoder called now would see an empty array.
        _receivedData = [];
        
        // Setup timeout timer
        _timeoutTimer = new Timer();
        // Timeout_Elapsed sets _timeout, which ends the polling loop in TaskCompletionAsync.
        _timeoutTimer.Elapsed += Timeout_Elapsed;
        
        _logger.LogInformation("XdOnePlusComms created {Id}", _id);
    }

    ~XdOnePlusComms()
    {
        // When the object is finalized, both handlers are detached so the comms layer and the
        // timer no longer call into it, and the timer is disposed.
        _logger.LogWarning("XdOnePlusComms Finalizer called {Id}", _id);
        _comms.DataReceived -= Comms_DataReceived;
        _timeoutTimer.Elapsed -= Timeout_Elapsed;
        _timeoutTimer.Dispose();
    }

    public bool Open(string port)
    {
        try
        {
            // A null or empty port name returns false without touching the comms layer. Exceptions
            // while opening are logged and reported as false.
            return !string.IsNullOrEmpty(port) && _comms.Open(port);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.Open");
            return false;
        }
    }

    public bool Close()
    {
        try
        {
            // The comms layer's result is passed through, and exceptions are logged and reported
            // as false.
            return _comms.Close();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.Open");
            return false;
        }
    }

    public List<string> GetComPorts()
    {
        try
        {
            // On failure an empty list is returned instead of an exception.
            return _comms.GetComPorts();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetComPorts");
            return [];
        }
    }

    /// <summary>
    /// Automatically detect all XdOne devices connected. Using a single API call, and the GetComPorts function, scan all
    /// com ports for XdOne devices... from a discovery method perspective, this isn't bad for quickly finding all
    /// devices that are connected to lab laptop.
    /// </summary>
    /// <returns></returns>
    public async Task<Dictionary<string, XdOnePlusPingResult>> ScanForDevicesAsync()
    {
        try
        {
            _logger.LogInformation("Starting automatic device scanning...");
            Dictionary<string, XdOnePlusPingResult> devices = [];

            // The port list comes straight from the comms layer rather than from GetComPorts, so
            // an exception here reaches the catch below and is rethrown.
            List<string> comPorts = _comms.GetComPorts();
            // A null or empty list skips the scan. The loop then asks the comms layer for the list
            // again rather than reusing this one.
            if (comPorts?.Count > 0)
            {
                // Check each available COM port for XdOne devices
                foreach (string comPort in _comms.GetComPorts())
                {
                    // Only macOS and Linux USB modem device names and Windows COM names are tried.
                    // Any other port name is passed over without being opened.
                    if ((comPort.StartsWith("/dev/tty.usbmodem") || comPort.StartsWith("/dev/ttyACM") || comPort.StartsWith("COM")) && Open(comPort))
                    {
                        // Ping and Close both happen while only this port is open, so ports are
                        // handled one after another, each opened, pinged and closed before the
                        // next.
                        XdOnePlusPingResult pingResult = await PingAsync(comPort);
                        Close();

                        // An empty serial means the ping got no reply (see PingAsync), so that
                        // port is left out of the result.
                        if (!string.IsNullOrEmpty(pingResult.SerialNumber))
                        {
                            // Results are keyed by serial number. If the same serial appears on a
                            // second port, the first port's entry is kept and the repeat is only
                            // logged.
                            if (devices.TryAdd(pingResult.SerialNumber, pingResult))
                            {
                                _logger.LogInformation("Device Detected: {Serial} on {ComPort}", pingResult.SerialNumber, pingResult.ComPort);
                            }
                            else
                            {
                                _logger.LogInformation("{SerialNumber} already exists", pingResult.SerialNumber);
                            }
                        }
                    }
                }
            }

            _logger.LogInformation("Finished automatic device scanning... found {Count} devices", devices.Count);
            return devices;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.ScanForDevicesAsync");
            throw;
        }
    }

    public async Task<XdOnePlusPingResult> PingAsync(string comPort)
    {
        try
        {
            List<byte> command = _xdOnePlusCommandService.Ping();

            // With no reply, the result has an empty serial, the XdOne model, the port name and
            // false, which ScanForDevicesAsync filters out. The port must already be open.
            return await SendAsync(command, GetTimeout)
                ? _deviceSettingsService.GetPingResult(_receivedData, comPort)
                : new XdOnePlusPingResult(string.Empty, XdOneModels.XdOne, comPort, false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.PingAsync");
            throw;
        }
    }

    /// <summary>
    /// Get battery level as percentage
    /// </summary>
    /// <returns></returns>
    public async Task<byte> GetBatteryLevelAsync()
    {
        try
        {
            List<byte> command = _xdOnePlusCommandService.GetBatteryLevel();
                
            // No reply gives 0, which callers cannot tell apart from a real 0 % reading except
            // through the warning log.
            if (await SendAsync(command, GetTimeout))
            {
                return _deviceSettingsService.GetBatteryLevel(_receivedData);
            }

            _logger.LogWarning("Battery level not received");
            return 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetBatteryLevelAsync");
            throw;
        }
    }
    
    /// <summary>
    /// Retrieves the current alarm count. See data type description for more info.
    /// </summary>
    /// <returns></returns>
    public async Task<XdOnePlusAlarmsCount?> GetAlarmCountAsync()
    {
        try
        {
            // If the device does not reply, there is no count (null), which the downloads report as
            // Error.
            XdOnePlusAlarmsCount? count = null;
            List<byte> command = _xdOnePlusCommandService.GetAlarmCount();

            if (await SendAsync(command, GetTimeout))
            {
                count = _alarmService.GetAlarmCount(_receivedData);
                _logger.LogInformation("Alarm Count: {Data}", count.ToString());
            }

            return count;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetAlarmCountAsync");
            throw;
        }
    }

    /// <summary>
    /// Retrieves the current event count. See data type description for more info.
    /// </summary>
    /// <returns></returns>
    public async Task<XdOnePlusEventsCount?> GetEventsCountAsync()
    {
        try
        {
            // The count stays null when no reply arrives, and GetEventsAsync turns that into
            // Error.
            XdOnePlusEventsCount? count = null;
            List<byte> command = _xdOnePlusCommandService.GetEventCount();
            if (await SendAsync(command, GetTimeout))
            {
                count = _eventService.GetEventsCount(_receivedData);
                _logger.LogInformation("Event Count: {Data}", count.ToString());
            }
            
            return count;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetEventsCountAsync");
            throw;
        }
    }

    public async Task<XdOnePlusEventsCount?> GetTelemetryCountAsync()
    {
        try
        {
            // Telemetry uses the same count type as events. A null here, from no reply, makes
            // GetTelemetryAsync return Error.
            XdOnePlusEventsCount? count = null;
            List<byte> command = _xdOnePlusCommandService.GetTelemetryCount();
            
            if (await SendAsync(command, GetTimeout))
            {
                count = _telemetryService.GetTelemetryCount(_receivedData);
                _logger.LogInformation("Telemetry Count: {Data}", count.ToString());
            }

            return count;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetTelemetryCountAsync");
            throw;
        }
    }

    /// <summary>
    /// Read device firmware version
    /// </summary>
    /// <returns></returns>
    public async Task<string> GetFirmwareVersionAsync()
    {
        try
        {
            List<byte> command = _xdOnePlusCommandService.GetFirmwareVersion();

            // No reply gives an empty string.
            return await SendAsync(command, GetTimeout)
                ? _deviceSettingsService.GetFirmwareVersion(_receivedData)
                : string.Empty;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetFirmwareVersionAsync");
            throw;
        }
    }

    /// <summary>
    /// Retrieves the current telemetry data from the device.
    /// </summary>
    /// <returns></returns>
    public async Task<XdOnePlusTelemetry> GetLiveTelemetryAsync(XdOneModels model, Units units)
    {
        try
        {
            List<byte> command = _xdOnePlusCommandService.GetLiveTelemetry();
            // No reply gives a default-constructed telemetry object rather than null.
            return await SendAsync(command, GetTimeout) 
                ? _telemetryService.GenerateLiveTelemetry(model, _receivedData, units) 
                : new XdOnePlusTelemetry();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetLiveTelemetryAsync");
            throw;
        }
    }
    
    /// <summary>
    /// Ask device to identify. This will read back device serial number which can be done using string command
    /// set XdOne-S012345 and XdOne-P012345, where the 01234 is the serial number. The device will also start
    /// flashing its warning LED
    /// </summary>
    /// <param name="serialNumber"></param>
    /// <returns></returns>
    public async Task<bool> IdentifyDeviceAsync(string serialNumber)
    {
        try
        {
            // An empty serial returns false and nothing is sent.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return false;
            }
            
            List<byte> command = _xdOnePlusCommandService.IdentifyDevice(serialNumber);
            
            // True only when a reply arrives and its status byte is Ack. The short-circuit keeps
            // GetAck from reading the older frame that stays in _receivedData when SendAsync
            // fails.
            return await SendAsync(command, GetTimeout) && GetAck();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.IdentifyDeviceAsync");
            throw;
        }
    }

    /// <summary>
    /// Get particle density in g/cm3
    /// </summary>
    /// <returns></returns>
    public async Task<float> GetParticleDensityAsync()
    {
        try
        {
            // 0 is returned when the device does not reply.
            float density = 0;
            List<byte> command = _xdOnePlusCommandService.GetParticleDensity();
            
            if(await SendAsync(command, GetTimeout))
            {
                density = _deviceSettingsService.GetParticleDensity(_receivedData);
                _logger.LogInformation("Particle Density = {ParticleDensity}", density);
            }

            return density;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetParticleDensityAsync");
            throw;
        }
    }

    /// <summary>
    /// Decides the download from the telemetry count. No count (the device did not reply) or a count
    /// at or above MaxDownloadValue returns Error, and zero returns NoMoreData. Exceptions are logged
    /// and turned into Error.
    /// </summary>
    public async Task<(Status, List<XdOnePlusTelemetry>)> GetTelemetryAsync(XdOneModels model, CancellationToken cancellationToken)
    {
        try
        {
            XdOnePlusEventsCount? eventsCount = await GetTelemetryCountAsync();
            // New is null here only when the whole count object is null. Otherwise New itself
            // becomes the number of passes in DownloadTelemetryAsync, so a count of 12 means
            // twelve requests.
            return eventsCount?.New == null 
                ? (Status.Error, []) 
                : eventsCount.New >= MaxDownloadValue 
                    ? (Status.Error, []) 
                    : eventsCount.New == 0 
                        ? (Status.NoMoreData, []) 
                        : await DownloadTelemetryAsync(model, eventsCount.New, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetTelemetryAsync");
            return (Status.Error, []);
        }
    }

    public async Task<(Status, List<XdOnePlusDeviceEvent>)> GetEventsAsync(CancellationToken cancellationToken)
    {
        try
        {
            XdOnePlusEventsCount? eventsCount = await GetEventsCountAsync();
            // Same decision chain as GetTelemetryAsync, applied to the event count. A count of 5
            // means five event requests.
            return eventsCount?.New == null 
                ? (Status.Error, []) 
                : eventsCount.New >= MaxDownloadValue 
                    ? (Status.Error, []) 
                    : eventsCount.New == 0 
                        ? (Status.NoMoreData, []) 
                        : await DownloadEventsAsync(eventsCount.New, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetEventsAsync");
            return (Status.Error,[]);
        }
    }

    public async Task<(Status, List<XdOnePlusDeviceEvent>)> GetTwaAlarmsAsync(XdOneModels model, CancellationToken cancellationToken)
    {
        try
        {
            XdOnePlusAlarmsCount? alarmsCount = await GetAlarmCountAsync();
            // The number of passes comes from NewTwa, while NewStel is the progress offset. With 3
            // STEL and 2 TWA alarms, the TWA progress reads 4 and 5.
            return alarmsCount?.NewTwa == null 
                ? (Status.Error, []) 
                : alarmsCount.NewTwa >= MaxDownloadValue 
                    ? (Status.Error, []) 
                    : alarmsCount.NewTwa == 0 
                        ? (Status.NoMoreData, []) 
                        : await DownloadAlarmsAsync(model, AlarmTypes.TWA, alarmsCount.NewTwa, alarmsCount.NewStel, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetTwaAlarmsAsync");
            return (Status.Error, []);
        }
    }

    public async Task<(Status, List<XdOnePlusDeviceEvent>)> GetStelAlarmsAsync(XdOneModels model, CancellationToken cancellationToken)
    {
        try
        {
            XdOnePlusAlarmsCount? alarmsCount = await GetAlarmCountAsync();
            // Each alarm entry point asks the device for the alarm count again. STEL progress
            // starts at 1 because its offset is 0.
            return alarmsCount?.NewStel == null 
                ? (Status.Error, []) 
                : alarmsCount.NewStel >= MaxDownloadValue 
                    ? (Status.Error, []) 
                    : alarmsCount.NewStel == 0 
                        ? (Status.NoMoreData, []) 
                        : await DownloadAlarmsAsync(model, AlarmTypes.STEL, alarmsCount.NewStel, 0, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetStelAlarmsAsync");
            return (Status.Error, []);
        }
    }

    public async Task<bool> ClearMemoryAsync(MemoryType memoryType)
    {
        try
        {
            List<byte> command = _xdOnePlusCommandService.ClearMemory(memoryType);

            // Clearing waits a fixed 1000 ms per attempt and succeeds only with an Ack in the
            // reply.
            return await SendAsync(command, 1000) && GetAck();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.ClearMemoryAsync");
            throw;
        }
    }

    public async Task<XdOnePlusAlarmThresholds> GetAlarmThresholdsAsync()
    {
        try
        {
            // (0, 0) is returned when no reply arrives.
            XdOnePlusAlarmThresholds thresholds = new(0, 0);
            List<byte> command = _xdOnePlusCommandService.GetAlarmThresholds();
            
            if (await SendAsync(command, GetTimeout))
            {
                thresholds = _alarmService.GetAlarmThresholds(_receivedData);
                _logger.LogInformation("{Data}", thresholds.ToString());
            }

            return thresholds;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetAlarmThresholdsAsync");
            throw;
        }
    }

    public async Task<bool> SetAlarmThresholdsAsync(XdOnePlusAlarmThresholds alarmThresholds)
    {
        try
        {
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetAlarmThresholds(alarmThresholds);
            // rval stays false when no reply arrives, and the outcome is logged either way. The
            // other setters below follow the same pattern.
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Alarm threshold updated {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetAlarmThresholdsAsync");
            throw;
        }
    }

    public async Task<XdOnePlusAlarmPeriods> GetAlarmPeriodsAsync()
    {
        try
        {
            // As with thresholds, (0, 0) stands for no reply.
            XdOnePlusAlarmPeriods alarmPeriods = new(0, 0);
            List<byte> command = _xdOnePlusCommandService.GetAlarmPeriods();
            
            if (await SendAsync(command, GetTimeout))
            {
                alarmPeriods = _alarmService.GetAlarmPeriods(_receivedData);
                _logger.LogInformation("{Data}", alarmPeriods.ToString());
            }

            return alarmPeriods;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetAlarmPeriodsAsync");
            throw;
        }
    }

    public async Task<bool> SetAlarmPeriodsAsync(XdOnePlusAlarmPeriods alarmPeriods)
    {
        try
        {
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetAlarmPeriods(alarmPeriods);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Alarm periods updated {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetAlarmPeriodsAsync");
            throw;
        }
    }

    public async Task<OperatingMode> GetOperatingModeAsync()
    {
        try
        {
            // Normal is the fallback, so a silent device reads as being in Normal mode.
            OperatingMode operatingMode = OperatingMode.Normal;
            List<byte> command = _xdOnePlusCommandService.GetOperatingMode();
            
            if (await SendAsync(command, GetTimeout))
            {
                operatingMode = _deviceSettingsService.GetOperatingMode(_receivedData);
                _logger.LogInformation("Operating Mode = {OperatingMode}", operatingMode);
            }

            return operatingMode;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetOperatingModeAsync");
            throw;
        }
    }

    public async Task<bool> SetOperatingModeAsync(OperatingMode operatingMode)
    {
        try
        {
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetOperatingMode(operatingMode);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Operating mode updated = {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetOperatingModeAsync");
            throw;
        }
    }

    public async Task<DateTimeOffset> GetDateTimeAsync(XdOneModels model)
    {
        try
        {
            List<byte> command = _xdOnePlusCommandService.GetDateTime();
            // No reply gives the default DateTimeOffset (year 1, zero offset), not the Unix epoch
            // used by the compliance deadline fallback.
            return await SendAsync(command, GetTimeout) ? _deviceSettingsService.GetDateTime(model, _receivedData) : new DateTimeOffset();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetDateTimeAsync");
            throw;
        }
    }

    public async Task<bool> SetDateTimeAsync(XdOneModels model)
    {
        try
        {
            bool rval = false;
            // No time value is passed in; only the model goes to the command service, which builds
            // what is sent.
            List<byte> command = _xdOnePlusCommandService.SetDateTime(model);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Date time updated = {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetDateTimeAsync");
            throw;
        }
    }

    public async Task<string> GetDeviceNameAsync()
    {
        try
        {
            List<byte> command = _xdOnePlusCommandService.GetDeviceName();
            // No reply gives an empty string.
            return await SendAsync(command, GetTimeout) ? _deviceSettingsService.GetDeviceName(_receivedData) : string.Empty;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetDeviceNameAsync");
            throw;
        }
    }

    public async Task<bool> SetDeviceNameAsync(string name)
    {
        try
        {
            if (string.IsNullOrEmpty(name))
            {
                // An empty name throws here, and the catch below logs it and rethrows it to the
                // caller.
                throw new ArgumentNullException(nameof(name));
            }
            
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetDeviceName(name);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Device name updated = {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetDeviceNameAsync");
            throw;
        }
    }

    public async Task<ushort> GetLogRateAsync(XdOneModels model)
    {
        try
        {
            // 0 on no reply. The model goes to the decoder but not to the command.
            ushort rval = 0;
            List<byte> command = _xdOnePlusCommandService.GetLogRate();
            if (await SendAsync(command, GetTimeout))
            {
                rval = _deviceSettingsService.GetLogRate(model, _receivedData);
                _logger.LogInformation("Log Rate = {LogRate}", rval);
            }

            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetLogRateAsync");
            throw;
        }
    }

    public async Task<bool> SetLogRateAsync(XdOneModels model, ushort logRate)
    {
        try
        {
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetLogRate(model, logRate);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Log rate updated = {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetLogRateAsync");
            throw;
        }
    }

    public async Task<bool> SetComplianceCheckModeAsync(XdOneModels model, bool enabled)
    {
        try
        {
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetComplianceCheckMode(model, enabled);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Compliance Audit Check mode updated {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetComplianceCheckModeAsync");
            throw;
        }
    }
    
    public async Task<XdOnePlusComplianceCheck> GetComplianceCheckAsync()
    {
        try
        {
            List<byte> command = _xdOnePlusCommandService.GetComplianceCheckResult();
            // No reply gives a default-constructed result.
            return await SendAsync(command, GetTimeout) ? _xdOnePlusComplianceCheckService.GetComplianceCheck(_receivedData) : new XdOnePlusComplianceCheck();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetComplianceCheckAsync");
            throw;
        }
    }

    public async Task<PmSizes> GetPmSizeAsync()
    {
        try
        {
            // PM1 is the fallback when no reply arrives.
            PmSizes pmSize = PmSizes.PM1;
            List<byte> command = _xdOnePlusCommandService.GetPmSize();
            if (await SendAsync(command, GetTimeout))
            {
                pmSize = _deviceSettingsService.GetPmSize(_receivedData);
                _logger.LogInformation("PM Size = {PmSize}", pmSize);
            }
            return pmSize;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetPmSizeAsync");
            throw;
        }
    }

    public async Task<bool> SetPmSizeAsync(PmSizes pmSize)
    {
        try
        {
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetPmSize(pmSize);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("PM Size updated = {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetPmSize");
            throw;
        }
    }

    public async Task<bool> RemoteShutdownAsync()
    {
        try
        {
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.RemoteShutdown();
            
            // Shutdown waits only GetTimeout (350 ms) per attempt, unlike most setting writes.
            if (await SendAsync(command, GetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Remote shutdown = {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.RemoteShutdownAsync");
            throw;
        }
    }
    
    public async Task<(Status, List<XdOnePlusShiftSummary>)> GetShiftSummariesAsync(XdOneModels model, CancellationToken cancellationToken)
    {
        try
        {
            // For the XdOne model the count is (0, 0) with no request sent, so the result is
            // NoMoreData.
            XdOnePlusEventsCount? summaryCount = await GetShiftSummaryCountAsync(model);
    
            return summaryCount?.New == null 
                ? (Status.Error, []) 
                : summaryCount.New >= MaxDownloadValue 
                    ? (Status.Error, []) 
                    : summaryCount.New == 0 
                        ? (Status.NoMoreData, []) 
                        : await DownloadShiftSummariesAsync(model, summaryCount.New, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetShiftSummariesAsync");
            return (Status.Error, []);
        }
    }

    public async Task<XdOnePlusEventsCount?> GetShiftSummaryCountAsync(XdOneModels model)
    {
        try
        {
            // The XdOne model is answered locally with a zero count, and only other models are
            // asked.
            if (model == XdOneModels.XdOne)
            {
                return new XdOnePlusEventsCount(0, 0);
            }

            XdOnePlusEventsCount? summaryCount = null;
            List<byte> command = _xdOnePlusCommandService.GetShiftSummaryCount();
            if (await SendAsync(command, GetTimeout))
            {
                summaryCount = _shiftSummaryService.GenerateShiftSummaryCount(_receivedData);
                _logger.LogInformation("Shift Summary Count: {Data}", summaryCount.ToString());
            }
            
            return summaryCount;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetShiftSummaryCountAsync");
            throw;
        }
    }

    public async Task<ushort> GetMinimumShiftTimeAsync(XdOneModels model)
    {
        try
        {
            ushort minimumShiftTime = 0;
            List<byte> command = _xdOnePlusCommandService.GetMinimumShiftTime();
            if (await SendAsync(command, GetTimeout))
            {
                minimumShiftTime = _deviceSettingsService.GetMinimumShiftTime(model, _receivedData);
                _logger.LogInformation("Minimum Shift Time = {ShiftTime}", minimumShiftTime);
            }

            return minimumShiftTime;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetMinimumShiftTimeAsync");
            throw;
        }
    }

    public async Task<bool> SetMinimumShiftTimeAsync(XdOneModels model, ushort shiftTime)
    {
        try
        {
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetMinimumShiftTime(model, shiftTime);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Minimum Shift Time updated = {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetMinimumShiftTimeAsync");
            throw;
        }
    }
    
    public async Task<DateTimeOffset> GetComplianceCheckDeadlineAsync(XdOneModels model)
    {
        try
        {
            // The Unix epoch is both the answer for XdOne and the fallback when no reply arrives.
            DateTimeOffset deadline = new(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            if (model == XdOneModels.XdOne)
            {
                return deadline;
            }

            List<byte> command = _xdOnePlusCommandService.GetComplianceCheckDeadline();
            if (await SendAsync(command, GetTimeout))
            {
                deadline = _xdOnePlusComplianceCheckService.GetComplianceCheckDeadline(_receivedData);
                _logger.LogInformation("Compliance Check Deadline: {Deadline}", deadline.ToString("o"));
            }

            return deadline;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetComplianceCheckDeadlineAsync");
            throw;
        }
    }

    public async Task<XdOnePlusCalibrationMultiplier> GetUserCalibrationMultiplierAsync(XdOneModels model)
    {
        try
        {
            // XdOne gets an all-zero multiplier with no request sent. Other models also get zeros
            // when no reply arrives.
            if (model == XdOneModels.XdOne)
            {
                return new XdOnePlusCalibrationMultiplier(0, 0, 0, 0);
            }
            
            XdOnePlusCalibrationMultiplier rval = new(0,0,0,0);
            List<byte> command = _xdOnePlusCommandService.GetUserCalibrationMultiplier();
            if (await SendAsync(command, GetTimeout))
            {
                rval = _deviceSettingsService.GetCalibrationMultiplier(_receivedData);
                _logger.LogInformation("User calibration multiplier = {Multiplier}", rval);
            }

            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetUserCalibrationMultiplierAsync");
            throw;
        }
    }

    public async Task<bool> SetUserCalibrationMultiplierAsync(XdOneModels model, XdOnePlusCalibrationMultiplier xdOnePlusUserCalibration)
    {
        try
        {
            // XdOne returns false and nothing is sent.
            if (model == XdOneModels.XdOne)
            {
                return false;
            }
            
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetUserCalibrationMultiplier(xdOnePlusUserCalibration);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Set User Calibration Multiplier: {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetUserCalibrationMultiplierAsync");
            throw;
        }
    }

    public async Task<bool> DeviceLockAsync(bool deviceLock)
    {
        try
        {
            List<byte> command = _xdOnePlusCommandService.DeviceLock(deviceLock);
            // Uses GetTimeout and needs an Ack.
            return await SendAsync(command, GetTimeout) && GetAck();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.DeviceLockAsync");
            throw;
        }
    }
    
    public async Task<bool> SetSerialNumberAsync(string serialNumber)
    {
        try
        {
            // Serials shorter than 7 characters return false before any command is built.
            if (string.IsNullOrEmpty(serialNumber) || serialNumber.Length < 7)
            {
                return false;
            }
            
            List<byte> command = _xdOnePlusCommandService.SetSerialNumber(serialNumber);
            return await SendAsync(command, SetTimeout) && GetAck();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetSerialNumberAsync");
            throw;
        }
    }
    
    public async Task<bool> SetParticleDensityAsync(float particleDensity)
    {
        try
        {
            bool result = false;
            List<byte> command = _xdOnePlusCommandService.SetParticleDensity(particleDensity);

            if (await SendAsync(command, SetTimeout))
            {
                result = GetAck();
            }
            _logger.LogInformation("Particle density updated = {Result}", result);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetParticleDensityAsync");
            throw;
        }
    }
    
    public async Task<string> GetOpcSerialAsync()
    {
        try
        {
            // Empty when no reply arrives.
            string serialNumber = string.Empty;
            List<byte> command = _xdOnePlusCommandService.GetOpcSerial();
            
            if (await SendAsync(command, GetTimeout))
            {
                serialNumber = _deviceSettingsService.GetOpcSerial(_receivedData);
                _logger.LogInformation("Serial number = {SerialNumber}", serialNumber);
            }

            return serialNumber;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetOpcSerialAsync");
            throw;
        }
    }

    public async Task<float> GetBatteryCycleCountAsync()
    {
        try
        {
            // The count is returned as a float and is 0 when no reply arrives.
            float count = 0;
            List<byte> command = _xdOnePlusCommandService.GetBatteryCycleCount();
            if (await SendAsync(command, GetTimeout))
            {
                count = _deviceSettingsService.GetBatteryCycleCount(_receivedData);
                _logger.LogInformation("Battery cycle count = {BatteryCycleCount}", count);
            }

            return count;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetBatteryCycleCountAsync");
            throw;
        }
    }

    public async Task<bool> ForceChargerOnOffAsync(byte onOff, byte stayAlive)
    {
        try
        {
            bool rval = false;
            // Both bytes go straight to the command service unchanged.
            List<byte> command = _xdOnePlusCommandService.ForceChargerOnOff(onOff, stayAlive);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Force Charger On Off = {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.ForceChargerOnOffAsync");
            throw;
        }
    }
    
    public async Task<bool> SetBatteryParametersAsync(XdOnePlusBatteryParameters xdOnePlusBatteryParameters)
    {
        try
        {
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetBatteryParameters(xdOnePlusBatteryParameters);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Set Battery Parameters = {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetBatteryParametersAsync");
            throw;
        }
    }
    
    public async Task<bool> SetComplianceCheckDeadlineAsync(XdOneModels model)
    {
        try
        {
            bool rval = false;
            List<byte> command = _xdOnePlusCommandService.SetComplianceCheckDeadline();
            // Sent with GetTimeout and needs an Ack.
            if (await SendAsync(command, GetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Compliance Check Deadline updated: {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetComplianceCheckDeadlineAsync");
            throw;
        }
    }

    public async Task<bool> SetCalibrationMultiplierAsync(XdOnePlusCalibrationMultiplier xdOnePlusCalibrationMultiplier)
    {
        try
        {
            bool rval = false;
            // Writes the multiplier without a model check, unlike
            // SetUserCalibrationMultiplierAsync.
            List<byte> command = _xdOnePlusCommandService.SetCalibrationMultiplier(xdOnePlusCalibrationMultiplier);
            if (await SendAsync(command, SetTimeout))
            {
                rval = GetAck();
            }
            _logger.LogInformation("Set Calibration Multiplier: {Result}", rval);
            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SetCalibrationMultiplierAsync");
            throw;
        }
    }
    
    public async Task<XdOnePlusCalibrationMultiplier> GetCalibrationMultiplierAsync()
    {
        try
        {
            // All zeros when no reply arrives. Decoded by the same settings-service method as the
            // user multiplier.
            XdOnePlusCalibrationMultiplier rval = new(0, 0, 0, 0);
            List<byte> command = _xdOnePlusCommandService.GetCalibrationMultiplier();
            if (await SendAsync(command, GetTimeout))
            {
                rval = _deviceSettingsService.GetCalibrationMultiplier(_receivedData);
                _logger.LogInformation("Calibration multiplier = {Multiplier}", rval);   
            }

            return rval;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetCalibrationMultiplierAsync");
            throw;
        }
    }
}
