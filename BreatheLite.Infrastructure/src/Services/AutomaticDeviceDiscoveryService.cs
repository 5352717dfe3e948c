using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using XdOnePlusComms;
using XdOnePlusComms.Enums;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;


namespace BreatheLite.Infrastructure.Services;

public partial class AutomaticDeviceDiscoveryService : IAutomaticDeviceDiscoveryService, IDisposable
{
    public event EventHandler<IReadOnlyList<DeviceDiscoveryInfo>>? DevicesDetected;
    public event EventHandler<IReadOnlyList<DeviceDiscoveryInfo>>? DevicesRemoved;
    public event EventHandler<IReadOnlyList<string>>? ErrorsDetected;
    
    /// <summary>
    /// Ports already seen on the previous tick; only ports absent from this list are pinged.
    /// </summary>
    private List<string> _discoveredComPorts;
    private List<DeviceDiscoveryInfo> _connectedDevices;
    private readonly System.Timers.Timer _autoDiscoverComPortTimer;
    private readonly IAppNotificationService _appNotificationService;
    private readonly IXdOnePlusComms _xdOnePlusComms;
    private readonly ILogger<AutomaticDeviceDiscoveryService> _logger;
    private const string NewSerialNoPattern = @"^[A-Za-z]{2}[0-9]{5}$";
    private const string OldSerialNoPattern = @"^[0-9]{10}$";

    public AutomaticDeviceDiscoveryService(IXdOnePlusComms xdOnePlusComms, 
        IAppNotificationService appNotificationService, 
        ILogger<AutomaticDeviceDiscoveryService> logger)
    {
        _xdOnePlusComms = xdOnePlusComms ?? throw new ArgumentNullException(nameof(xdOnePlusComms));
        _appNotificationService = appNotificationService ?? throw new ArgumentNullException(nameof(appNotificationService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _discoveredComPorts = new List<string>();
        _connectedDevices = new List<DeviceDiscoveryInfo>();
        // Polls every 5000 ms, which is 5 seconds; System.Timers.Timer raises Elapsed on
        // thread-pool threads and does not wait for the previous handler.
        _autoDiscoverComPortTimer = new Timer(5000);
        _autoDiscoverComPortTimer.Elapsed += AutoDiscoverComPortTimerElapsed;
    }

    public bool Start()
    {
        // Starting clears all state, so every present port is pinged again and its device reported
        // as new.
        _discoveredComPorts = new List<string>();
        _connectedDevices = new List<DeviceDiscoveryInfo>();
        _logger.LogInformation("ADD Service started.");
        _logger.LogInformation("ADD COM Ports: {ComPorts}", string.Join(", ", _xdOnePlusComms.GetComPorts()));
        _autoDiscoverComPortTimer.Start();
        return true;
    }

    public bool Stop()
    {
        _logger.LogInformation("ADD Service stopped.");
        _autoDiscoverComPortTimer.Stop();
        return true;
    }

    /// <summary>
    /// Unlike Start, keeps the known ports and devices, so devices already found are not reported
    /// again.
    /// </summary>
    public bool Resume()
    {
        _logger.LogInformation("ADD Service Resumed.");
        _autoDiscoverComPortTimer.Start();
        return true;
    }

    /// <summary>
    /// This method handles the discovery of new XdOnePlus Instruments connected to the computer.
    /// </summary>
    /// <param name="source">The source object that triggered the event.</param>
    /// <param name="e">The elapsed event arguments containing information about the timer event.</param>
    /// <remarks>
    /// The method performs the following steps:
    /// 1. Retrieves a list of all available COM ports from the XdOnePlusComms instance.
    /// 2. Iterates through each new COM port and pings the device to check for connected XdOne instruments.
    /// 3. If a new XdOne instrument with a valid serial number is detected, it is added to the connected devices list and the newXdOnes list.
    /// 4. Removes any XdOne instruments from the connected devices list that are no longer connected to the computer and adds them to the removedXdOnes list.
    /// 5. Triggers the DevicesDetected event if any new XdOne instruments were detected.
    /// 6. Triggers the DevicesRemoved event if any XdOne instruments were removed.
    /// 7. Triggers the ErrorsDetected event if any devices were in bootloader mode or had an invalid serial number.
    /// </remarks>
    private async void AutoDiscoverComPortTimerElapsed(object source, ElapsedEventArgs e)
    {
        // Async void handler: exceptions must be caught here, as nothing awaits it.
        try
        {
            var allComPorts = _xdOnePlusComms.GetComPorts();
            var newXdOnes = new List<DeviceDiscoveryInfo>();
            var removedXdOnes = new List<DeviceDiscoveryInfo>();
            var errors = new List<string>();
            if (allComPorts?.Count > 0)
            {
                foreach (var comPort in allComPorts)
                {
                    // A port that failed as bootloader or bad serial is still recorded below, so
                    // it is not retried until it disappears and comes back.
                    if (!_discoveredComPorts.Contains(comPort))
                    {
                        var deviceDiscoveryResult = await PingDeviceAsync(comPort);
                        if (deviceDiscoveryResult.PingResult.BootloaderMode)
                        {
                            _logger.LogInformation("Device in bootloader mode detected on {Port}", deviceDiscoveryResult.PingResult.ComPort);
                            await _appNotificationService.AddAsync(new AppNotification("AA00000", NotificationType.Warning, "Device in Bootloader Mode", $"The device on {deviceDiscoveryResult.PingResult.ComPort} is in bootloader mode."));
                            errors.Add($"The device on {deviceDiscoveryResult.PingResult.ComPort} is in bootloader mode.");
                        }
                        else if (!IsValidSerialNumber(deviceDiscoveryResult.PingResult.SerialNumber))
                        {
                            errors.Add($"The device on {deviceDiscoveryResult.PingResult.ComPort} has an invalid serial number and needs to be reset. Please contact support@vendor.example");
                            _logger.LogError("The device on {Port} has an invalid serial number and needs to be reset. Please contact support@vendor.example", deviceDiscoveryResult.PingResult.ComPort);
                            await _appNotificationService.AddAsync(new AppNotification("AA00000", NotificationType.Error, "Invalid Serial Number", $"The device on {deviceDiscoveryResult.PingResult.ComPort} has an invalid serial number and needs to be reset. Please contact support@vendor.example"));
                        }
                        else
                        {
                            _logger.LogInformation("New Device Added: {Result}", deviceDiscoveryResult.ToString());
                            _connectedDevices.Add(deviceDiscoveryResult);
                            newXdOnes.Add(deviceDiscoveryResult);
                        }
                    }
                }
            }
            else
            {
                _logger.LogInformation("ADD detected no com ports.");
            }

            // Replaces the known list with this scan; a null result from GetComPorts is stored as
            // is.
            _discoveredComPorts = allComPorts;

            // Send notifications for new XdOnes
            if (newXdOnes.Count > 0)
            {
                DevicesDetected?.Invoke(this, newXdOnes);
            }

            // Remove connected XdOne if not connected to computer anymore.
            foreach (var device in _connectedDevices)
            {
                // A device counts as removed when its port is no longer listed.
                if (!_discoveredComPorts.Contains(device.PingResult.ComPort))
                {
                    _logger.LogInformation("Device Removed: {Device}", device.ToString());
                    removedXdOnes.Add(device);
                }
            }

            if (removedXdOnes.Count > 0)
            {
                // Removal happens after the loop over _connectedDevices, because changing a list
                // while enumerating it throws.
                foreach (var removedDevice in removedXdOnes)
                {
                    _connectedDevices.Remove(removedDevice);
                }
                // Send notifications for removed XdOnes
                DevicesRemoved?.Invoke(this, removedXdOnes);
            }

            if (errors.Count > 0)
            {
                ErrorsDetected?.Invoke(this, errors);
            }
        }
        catch (Exception exception)
        {
            // Failures are logged at information level and the tick is dropped; the next tick
            // scans again.
            _logger.LogInformation(exception, "AutomaticDeviceDiscoveryService.AutoDiscoverComPortTimerElapsed");
        }
    }

    /// <summary>
    /// Asynchronously pings a device to retrieve device information.
    /// </summary>
    /// <param name="comPort">The COM port of the device to ping.</param>
    /// <returns>
    /// Returns a task representing the asynchronous operation. The task result contains the device discovery information.
    /// </returns>
    private async Task<DeviceDiscoveryInfo> PingDeviceAsync(string comPort)
    {
        // Returned even when the port cannot be opened or a call throws, so only the fields set
        // before that point are filled.
        var deviceDiscoveryInfo = new DeviceDiscoveryInfo(comPort);
        try
        {
            if (_xdOnePlusComms.Open(comPort))
            {
                deviceDiscoveryInfo.PingResult = await _xdOnePlusComms.PingAsync(comPort);
                deviceDiscoveryInfo.Name = await _xdOnePlusComms.GetDeviceNameAsync();
                deviceDiscoveryInfo.FirmwareVersion = await _xdOnePlusComms.GetFirmwareVersionAsync();
                deviceDiscoveryInfo.BatteryLevel = await _xdOnePlusComms.GetBatteryLevelAsync();
                // The compliance deadline is read only for this model; for others
                // ComplianceDueDate is left unset.
                if (deviceDiscoveryInfo.PingResult.Model == XdOneModels.XdOnePlus)
                {
                    deviceDiscoveryInfo.ComplianceDueDate = (await _xdOnePlusComms.GetComplianceCheckDeadlineAsync(deviceDiscoveryInfo.PingResult.Model)).DateTime;
                }
                // Skipped when a call above throws, so the port may be left open.
                _xdOnePlusComms.Close();
            }

            return deviceDiscoveryInfo;
        }
        catch (Exception exception)
        {
            _logger.LogInformation(exception, "AutomaticDeviceDiscoveryService.PingDeviceAsync");
            return deviceDiscoveryInfo;
        }
    }

    /// <summary>
    /// Accepts either two letters and five digits, as "AB12345", or ten digits, as "0123456789";
    /// both patterns are anchored.
    /// </summary>
    [GeneratedRegex($"{NewSerialNoPattern}|{OldSerialNoPattern}")]
    private static partial Regex SerialNumberRegex();

    private static bool IsValidSerialNumber(string input)
    {
        // IsMatch throws on a null serial number, which the timer handler's catch then absorbs for
        // that tick.
        return SerialNumberRegex().IsMatch(input);
    }

    public void Dispose()
    {
        // Unhooks the handler before disposing so a queued tick does not call into a disposed
        // service.
        _autoDiscoverComPortTimer.Elapsed -= AutoDiscoverComPortTimerElapsed;
        _autoDiscoverComPortTimer.Dispose();
        GC.SuppressFinalize(this);
    }
}
