using System.ComponentModel.DataAnnotations.Schema;
using BreatheLite.Core.Interfaces;
using Jalmebex.Particulates.Enums;
using Microsoft.Extensions.DependencyInjection;
using XdOnePlusComms;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace BreatheLite.Core.Models;

/// <summary>
/// Represents an XD One or XD One Plus monitor: the stored record of the device and its settings,
/// together with its runtime state and the comms used to talk to it.
/// </summary>
/// <remarks>Every device operation opens the device's port, talks to it through the project's
/// <see cref="IXdOnePlusComms"/> and closes the port again, so the port is free between operations
/// (discovery and the bootloader open it themselves). Operations on one device wait for each
/// other. Thresholds are held in <see cref="Units"/>; the device itself works in µg/m³.</remarks>
public class XdOneDevice : IDeviceSettings
{
    /// <summary>
    /// Test durations the compliance check command sends to each model (see
    /// XdOnePlusComplianceCheckService.CreateCommand), in seconds; used for the progress shown.
    /// </summary>
    private const int XdOneComplianceCheckDuration = 20;
    private const int XdOnePlusComplianceCheckDuration = 30;

    /// <summary>
    /// Time between two reads of the compliance check result, in milliseconds.
    /// </summary>
    private const int ComplianceCheckPollInterval = 1000;

    /// <summary>
    /// Characters a device name may not contain.
    /// </summary>
    private static readonly char[] InvalidNameCharacters = ['<', '>', ':', '/', '\\', '|', '?', '*', '"', '.'];

    private readonly SemaphoreSlim _commsLock = new(1, 1);
    private IServiceScope? _commsScope;
    private IXdOnePlusComms? _comms;

    /// <summary>
    /// Initializes a new instance of the <see cref="XdOneDevice"/> class.
    /// </summary>
    public XdOneDevice()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="XdOneDevice"/> class for a device added by hand.
    /// </summary>
    /// <param name="serial">The serial number.</param>
    /// <param name="name">The device name.</param>
    /// <param name="model">The model.</param>
    public XdOneDevice(string serial, string name, XdOneModels model)
    {
        Serial = serial;
        Name = name;
        Model = model;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="XdOneDevice"/> class for a discovered device.
    /// </summary>
    /// <param name="serial">The serial number.</param>
    /// <param name="name">The device name.</param>
    /// <param name="model">The model.</param>
    /// <param name="comPort">The port the device is connected to.</param>
    /// <param name="connected">Whether the device is connected.</param>
    /// <param name="firmwareVersion">The firmware version.</param>
    /// <param name="complianceDue">The compliance check deadline.</param>
    /// <param name="battery">The battery level, in percent.</param>
    public XdOneDevice(string serial, string name, XdOneModels model, string comPort, bool connected,
                       string firmwareVersion, DateTime complianceDue, byte battery)
        : this(serial, name, model)
    {
        ComPort = comPort;
        Connected = connected;
        FirmwareVersion = firmwareVersion;
        LastComplianceCheck = complianceDue;
        BatteryLevel = battery;
    }

    #region Persisted properties

    /// <summary>
    /// Gets or sets the unique identifier for this instance.
    /// </summary>
    public Guid Id { get; set; } = Guid.CreateVersion7();

    /// <summary>
    /// Gets or sets the serial number of the device.
    /// </summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the user-defined name of the device.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the instrument model.
    /// </summary>
    public XdOneModels Model { get; set; }

    /// <summary>
    /// Gets or sets the port the device was last seen on.
    /// </summary>
    public string ComPort { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether the device is connected.
    /// </summary>
    public bool Connected { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the device is archived.
    /// </summary>
    public bool Archived { get; set; }

    /// <summary>
    /// Gets or sets the firmware version held by the device.
    /// </summary>
    public string FirmwareVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether newer firmware is available for the device.
    /// </summary>
    public bool FirmwareUpdateAvailable { get; set; }

    /// <summary>
    /// Gets or sets the battery level, in percent.
    /// </summary>
    public byte BatteryLevel { get; set; }

    /// <summary>
    /// Gets or sets the compliance check deadline (UTC), as read from the device.
    /// </summary>
    public DateTime LastComplianceCheck { get; set; }

    /// <summary>
    /// Gets or sets the TWA period.
    /// </summary>
    public uint TwaPeriod { get; set; }

    /// <summary>
    /// Gets or sets the STEL period.
    /// </summary>
    public uint StelPeriod { get; set; }

    /// <summary>
    /// Gets or sets the STEL threshold, in <see cref="Units"/>.
    /// </summary>
    public float StelThreshold { get; set; }

    /// <summary>
    /// Gets or sets the TWA threshold, in <see cref="Units"/>.
    /// </summary>
    public float TwaThreshold { get; set; }

    /// <summary>
    /// Gets or sets the log rate.
    /// </summary>
    public ushort LogRate { get; set; }

    /// <summary>
    /// Gets or sets the operating mode.
    /// </summary>
    public OperatingMode OperatingMode { get; set; }

    /// <summary>
    /// Gets or sets the particle size.
    /// </summary>
    public PmSizes PmSize { get; set; }

    /// <summary>
    /// Gets or sets the particle density.
    /// </summary>
    public float ParticleDensity { get; set; }

    /// <summary>
    /// Gets or sets the units the thresholds and readings are shown in.
    /// </summary>
    public Units Units { get; set; }

    /// <summary>
    /// Gets or sets the Minimum Shift Time (seconds).
    /// </summary>
    public ushort MinimumShiftTime { get; set; }

    #endregion

    #region Runtime properties

    /// <summary>
    /// Gets the image of the device model, e.g. "_content/BreatheLite.Razor/img/XdOnePlus.png".
    /// </summary>
    [NotMapped]
    public string Icon => $"_content/BreatheLite.Razor/img/{Model}.png";

    /// <summary>
    /// Gets a value indicating whether a download is running.
    /// </summary>
    [NotMapped]
    public bool IsDownloading { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the device is held for a firmware update.
    /// </summary>
    [NotMapped]
    public bool InBootloaderMode { get; private set; }

    /// <summary>
    /// Gets the number of new items (telemetry, alarms, events and shift summaries) waiting to be downloaded.
    /// </summary>
    [NotMapped]
    public uint TotalCount { get; private set; }

    /// <summary>
    /// Gets the number of new telemetry records on the device.
    /// </summary>
    [NotMapped]
    public uint TelemetryCount { get; private set; }

    /// <summary>
    /// Gets the number of new STEL and TWA alarms on the device.
    /// </summary>
    [NotMapped]
    public uint AlarmCount { get; private set; }

    /// <summary>
    /// Gets the number of new events on the device.
    /// </summary>
    [NotMapped]
    public uint EventCount { get; private set; }

    /// <summary>
    /// Gets the number of new shift summaries on the device.
    /// </summary>
    [NotMapped]
    public uint ShiftSummaryCount { get; private set; }

    /// <summary>
    /// Gets the number of the telemetry record being downloaded.
    /// </summary>
    [NotMapped]
    public uint TelemetryProgress { get; private set; }

    /// <summary>
    /// Gets the number of the alarm being downloaded.
    /// </summary>
    [NotMapped]
    public uint AlarmsProgress { get; private set; }

    /// <summary>
    /// Gets the number of the event being downloaded.
    /// </summary>
    [NotMapped]
    public uint EventsProgress { get; private set; }

    /// <summary>
    /// Gets the number of the shift summary being downloaded.
    /// </summary>
    [NotMapped]
    public uint ShiftSummaryProgress { get; private set; }

    /// <summary>
    /// Gets the telemetry download progress, 0 to 100.
    /// </summary>
    [NotMapped]
    public int TelemetryPercentage { get; private set; }

    /// <summary>
    /// Gets the alarms download progress, 0 to 100.
    /// </summary>
    [NotMapped]
    public int AlarmsPercentage { get; private set; }

    /// <summary>
    /// Gets the events download progress, 0 to 100.
    /// </summary>
    [NotMapped]
    public int EventsPercentage { get; private set; }

    /// <summary>
    /// Gets the shift summaries download progress, 0 to 100.
    /// </summary>
    [NotMapped]
    public int ShiftSummaryPercentage { get; private set; }

    /// <summary>
    /// Gets the compliance check progress, 0 to 100.
    /// </summary>
    [NotMapped]
    public int CompliancePercentage { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    /// Creates the comms for this device in a scope of its own, so the compliance check's session
    /// token written by the command service is read back by the same comms. Replaces (and
    /// releases) any comms created before.
    /// </summary>
    /// <param name="serviceProvider">The service provider the comms are resolved from.</param>
    public void InitializeComms(IServiceProvider serviceProvider)
    {
        if (_comms is not null)
        {
            _comms.TelemetryDownloadProgress -= OnTelemetryDownloadProgress;
            _comms.AlarmsDownloadProgress -= OnAlarmsDownloadProgress;
            _comms.EventsDownloadProgress -= OnEventsDownloadProgress;
            _comms.ShiftSummariesDownloadProgress -= OnShiftSummariesDownloadProgress;
        }
        _commsScope?.Dispose();

        _commsScope = serviceProvider.CreateScope();
        _comms = _commsScope.ServiceProvider.GetRequiredService<IXdOnePlusComms>();
        _comms.TelemetryDownloadProgress += OnTelemetryDownloadProgress;
        _comms.AlarmsDownloadProgress += OnAlarmsDownloadProgress;
        _comms.EventsDownloadProgress += OnEventsDownloadProgress;
        _comms.ShiftSummariesDownloadProgress += OnShiftSummariesDownloadProgress;
    }

    /// <summary>
    /// Gets the number of whole days left until the compliance check deadline; zero or less when due.
    /// </summary>
    public int GetComplianceCountdown() => (int)(LastComplianceCheck - DateTime.UtcNow).TotalDays;

    /// <summary>
    /// Gets the serial ports the device can be connected to.
    /// </summary>
    public List<string> GetComPorts() => Comms.GetComPorts();

    /// <summary>
    /// Checks the device name: not empty and none of &lt; &gt; : / \ | ? * " .
    /// </summary>
    public bool IsValid() => !string.IsNullOrWhiteSpace(Name) && Name.IndexOfAny(InvalidNameCharacters) < 0;

    /// <summary>
    /// Marks the device as held (or released) for a firmware update.
    /// </summary>
    /// <param name="enabled">True while the bootloader owns the device.</param>
    public void SetBootloaderMode(bool enabled) => InBootloaderMode = enabled;

    /// <summary>
    /// Converts the thresholds after <see cref="Units"/> has been switched between µg/m³ and mg/m³.
    /// </summary>
    public void UnitsChanged()
    {
        if (Units == Units.mg_m3)
        {
            StelThreshold /= 1000;
            TwaThreshold /= 1000;
        }
        else
        {
            StelThreshold *= 1000;
            TwaThreshold *= 1000;
        }
    }

    /// <summary>
    /// Pings the device on its port.
    /// </summary>
    /// <returns>True when this device (its serial number) answers.</returns>
    public async Task<bool> PingDeviceAsync()
    {
        return await UseCommsAsync(async comms =>
            string.Equals((await comms.PingAsync(ComPort)).SerialNumber, Serial, StringComparison.OrdinalIgnoreCase),
            () => false);
    }

    /// <summary>
    /// Asks the device to identify itself (flashes its LED).
    /// </summary>
    /// <returns>True when the device acknowledged.</returns>
    public async Task<bool> IdentifyDeviceAsync()
    {
        return await UseCommsAsync(comms => comms.IdentifyDeviceAsync(Serial), () => false);
    }

    /// <summary>
    /// Reads battery level, firmware version, the counts of new items and, for models that hold
    /// one, the compliance check deadline, and keeps them on this device.
    /// </summary>
    /// <returns>The statistics read.</returns>
    /// <exception cref="IOException">The port could not be opened.</exception>
    public async Task<DeviceStats> GetStatsAsync()
    {
        DeviceStats stats = await UseCommsAsync(async comms =>
        {
            byte batteryLevel = await comms.GetBatteryLevelAsync();
            string firmwareVersion = await comms.GetFirmwareVersionAsync();
            // A count the device did not answer shows as zero.
            XdOnePlusAlarmsCount alarms = await comms.GetAlarmCountAsync() ?? new(0, 0, 0, 0);
            XdOnePlusEventsCount events = await comms.GetEventsCountAsync() ?? new(0, 0);
            XdOnePlusEventsCount telemetry = await comms.GetTelemetryCountAsync() ?? new(0, 0);
            XdOnePlusEventsCount shiftSummaries = await comms.GetShiftSummaryCountAsync(Model) ?? new(0, 0);

            var deviceStats = new DeviceStats(batteryLevel, firmwareVersion,
                                              alarms.NewTwa, alarms.TotalTwa,
                                              alarms.NewStel, alarms.TotalStel,
                                              events.New, events.Total,
                                              telemetry.New, telemetry.Total,
                                              shiftSummaries.New, shiftSummaries.Total);

            // The XD One holds no compliance check deadline.
            if (Model != XdOneModels.XdOne)
            {
                deviceStats.ComplianceCheckDeadline = await comms.GetComplianceCheckDeadlineAsync(Model);
                deviceStats.CalculateComplianceCountdown();
            }

            return deviceStats;
        }, ThrowPortNotOpened<DeviceStats>);

        BatteryLevel = stats.BatteryLevel;
        FirmwareVersion = stats.FirmwareVersion ?? string.Empty;
        if (Model != XdOneModels.XdOne)
        {
            LastComplianceCheck = stats.ComplianceCheckDeadline.DateTime;
        }

        TelemetryCount = stats.NewTelemetry;
        AlarmCount = stats.NewStel + stats.NewTwa;
        EventCount = stats.NewEvents;
        ShiftSummaryCount = stats.NewShiftSummaries;
        TotalCount = TelemetryCount + AlarmCount + EventCount + ShiftSummaryCount;

        return stats;
    }

    /// <summary>
    /// Reads the device name and settings from the device. Thresholds are converted to <see cref="Units"/>.
    /// </summary>
    /// <returns>True when the settings were read; false when the port could not be opened.</returns>
    public async Task<bool> GetDeviceSettingsAsync()
    {
        return await UseCommsAsync(async comms =>
        {
            Name = await comms.GetDeviceNameAsync();
            OperatingMode = await comms.GetOperatingModeAsync();
            PmSize = await comms.GetPmSizeAsync();
            LogRate = await comms.GetLogRateAsync(Model);
            ParticleDensity = await comms.GetParticleDensityAsync();

            XdOnePlusAlarmPeriods periods = await comms.GetAlarmPeriodsAsync();
            TwaPeriod = periods.TwaPeriod;
            StelPeriod = periods.StelPeriod;

            XdOnePlusAlarmThresholds thresholds = await comms.GetAlarmThresholdsAsync();
            StelThreshold = FromDeviceUnits(thresholds.Stel);
            TwaThreshold = FromDeviceUnits(thresholds.Twa);

            // Shift summaries, and with them the minimum shift time, are XD One Plus only.
            if (Model != XdOneModels.XdOne)
            {
                MinimumShiftTime = await comms.GetMinimumShiftTimeAsync(Model);
            }

            return true;
        }, () => false);
    }

    /// <summary>
    /// Writes the device name and settings to the device. Thresholds are converted from <see cref="Units"/>.
    /// </summary>
    /// <returns>True when the device acknowledged every setting.</returns>
    public async Task<bool> SetDeviceSettingsAsync()
    {
        return await UseCommsAsync(async comms =>
        {
            bool result = await comms.SetDeviceNameAsync(Name);
            result &= await comms.SetOperatingModeAsync(OperatingMode);
            result &= await comms.SetPmSizeAsync(PmSize);
            result &= await comms.SetLogRateAsync(Model, LogRate);
            result &= await comms.SetParticleDensityAsync(ParticleDensity);
            result &= await comms.SetAlarmPeriodsAsync(new XdOnePlusAlarmPeriods(TwaPeriod, StelPeriod));
            result &= await comms.SetAlarmThresholdsAsync(new XdOnePlusAlarmThresholds(ToDeviceUnits(StelThreshold), ToDeviceUnits(TwaThreshold)));

            if (Model != XdOneModels.XdOne)
            {
                result &= await comms.SetMinimumShiftTimeAsync(Model, MinimumShiftTime);
            }

            return result;
        }, () => false);
    }

    /// <summary>
    /// Reads the operating mode from the device.
    /// </summary>
    /// <exception cref="IOException">The port could not be opened.</exception>
    public async Task<OperatingMode> GetOperatingModeAsync()
    {
        return await UseCommsAsync(comms => comms.GetOperatingModeAsync(), ThrowPortNotOpened<OperatingMode>);
    }

    /// <summary>
    /// Writes <see cref="OperatingMode"/> to the device.
    /// </summary>
    /// <returns>True when the device acknowledged.</returns>
    public async Task<bool> SetOperatingModeAsync()
    {
        return await UseCommsAsync(comms => comms.SetOperatingModeAsync(OperatingMode), () => false);
    }

    /// <summary>
    /// Reads the live reading from the device, in <see cref="Units"/>.
    /// </summary>
    /// <exception cref="IOException">The port could not be opened.</exception>
    public async Task<XdOnePlusTelemetry> GetLiveReadingAsync()
    {
        return await UseCommsAsync(comms => comms.GetLiveTelemetryAsync(Model, Units), ThrowPortNotOpened<XdOnePlusTelemetry>);
    }

    /// <summary>
    /// Clears the given memory of the device.
    /// </summary>
    /// <param name="memoryType">The memory to clear.</param>
    /// <returns>True when the device acknowledged.</returns>
    public async Task<bool> ClearMemoryAsync(MemoryType memoryType)
    {
        return await UseCommsAsync(comms => comms.ClearMemoryAsync(memoryType), () => false);
    }

    /// <summary>
    /// Runs the compliance check on the device and waits for its result, updating
    /// <see cref="CompliancePercentage"/>. On a pass, a model that holds a deadline gets a new one,
    /// which is kept in <see cref="LastComplianceCheck"/>. Cancelling stops the check on the device.
    /// </summary>
    /// <param name="cancellationToken">Cancels the check.</param>
    /// <returns>The result; NotRunning when the device did not start the check or did not answer.</returns>
    public async Task<XdOnePlusComplianceCheck?> RunComplianceCheckAsync(CancellationToken cancellationToken)
    {
        CompliancePercentage = 0;
        return await UseCommsAsync(async comms =>
        {
            if (!await comms.SetComplianceCheckModeAsync(Model, true))
            {
                return new XdOnePlusComplianceCheck();
            }

            int duration = Model == XdOneModels.XdOne ? XdOneComplianceCheckDuration : XdOnePlusComplianceCheckDuration;
            DateTime started = DateTime.UtcNow;
            XdOnePlusComplianceCheck? complianceCheck;
            do
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    await comms.SetComplianceCheckModeAsync(Model, false);
                    return new XdOnePlusComplianceCheck { Result = ComplianceCheckResult.AbortedByUser };
                }

                await Task.Delay(ComplianceCheckPollInterval);
                complianceCheck = await comms.GetComplianceCheckAsync();
                CompliancePercentage = (int)Math.Min(99, (DateTime.UtcNow - started).TotalSeconds * 100 / duration);
            }
            while (complianceCheck?.Result == ComplianceCheckResult.InProgress);

            if (complianceCheck?.Result == ComplianceCheckResult.Pass && Model != XdOneModels.XdOne)
            {
                await comms.SetComplianceCheckDeadlineAsync(Model);
                LastComplianceCheck = (await comms.GetComplianceCheckDeadlineAsync(Model)).DateTime;
            }

            CompliancePercentage = 100;
            return complianceCheck;
        }, () => new XdOnePlusComplianceCheck());
    }

    /// <summary>
    /// Downloads the new telemetry records. <see cref="TelemetryProgress"/> and
    /// <see cref="TelemetryPercentage"/> follow the download.
    /// </summary>
    /// <param name="cancellationToken">Stops the download; the records read so far are returned.</param>
    public async Task<(Status Status, List<XdOnePlusTelemetry> Telemetry)> DownloadTelemetryAsync(CancellationToken cancellationToken)
    {
        TelemetryProgress = 0;
        TelemetryPercentage = 0;
        IsDownloading = true;
        try
        {
            return await UseCommsAsync(comms => comms.GetTelemetryAsync(Model, cancellationToken), () => (Status.Error, new List<XdOnePlusTelemetry>()));
        }
        finally
        {
            IsDownloading = false;
        }
    }

    /// <summary>
    /// Downloads the new STEL alarms, then the new TWA alarms. <see cref="AlarmsProgress"/> and
    /// <see cref="AlarmsPercentage"/> follow the download.
    /// </summary>
    /// <param name="cancellationToken">Stops the download; the alarms read so far are returned.</param>
    public async Task<(Status Status, List<XdOnePlusDeviceEvent> Alarms)> DownloadAlarmsAsync(CancellationToken cancellationToken)
    {
        AlarmsProgress = 0;
        AlarmsPercentage = 0;
        IsDownloading = true;
        try
        {
            return await UseCommsAsync(async comms =>
            {
                // STEL first: the comms count the TWA progress on from the new STEL alarms.
                (Status stelStatus, List<XdOnePlusDeviceEvent> alarms) = await comms.GetStelAlarmsAsync(Model, cancellationToken);
                (Status twaStatus, List<XdOnePlusDeviceEvent> twaAlarms) = await comms.GetTwaAlarmsAsync(Model, cancellationToken);
                alarms.AddRange(twaAlarms);
                return (stelStatus == Status.Error ? Status.Error : twaStatus, alarms);
            }, () => (Status.Error, new List<XdOnePlusDeviceEvent>()));
        }
        finally
        {
            IsDownloading = false;
        }
    }

    /// <summary>
    /// Downloads the new events. <see cref="EventsProgress"/> and <see cref="EventsPercentage"/>
    /// follow the download.
    /// </summary>
    /// <param name="cancellationToken">Stops the download; the events read so far are returned.</param>
    public async Task<(Status Status, List<XdOnePlusDeviceEvent> Events)> DownloadEventsAsync(CancellationToken cancellationToken)
    {
        EventsProgress = 0;
        EventsPercentage = 0;
        IsDownloading = true;
        try
        {
            return await UseCommsAsync(comms => comms.GetEventsAsync(cancellationToken), () => (Status.Error, new List<XdOnePlusDeviceEvent>()));
        }
        finally
        {
            IsDownloading = false;
        }
    }

    /// <summary>
    /// Downloads the new shift summaries. <see cref="ShiftSummaryProgress"/> and
    /// <see cref="ShiftSummaryPercentage"/> follow the download.
    /// </summary>
    /// <param name="cancellationToken">Stops the download; the summaries read so far are returned.</param>
    public async Task<(Status Status, List<XdOnePlusShiftSummary> ShiftSummaries)> DownloadShiftSummariesAsync(CancellationToken cancellationToken)
    {
        ShiftSummaryProgress = 0;
        ShiftSummaryPercentage = 0;
        IsDownloading = true;
        try
        {
            return await UseCommsAsync(comms => comms.GetShiftSummariesAsync(Model, cancellationToken), () => (Status.Error, new List<XdOnePlusShiftSummary>()));
        }
        finally
        {
            IsDownloading = false;
        }
    }

    #endregion

    #region Private Methods

    private IXdOnePlusComms Comms => _comms ?? throw new InvalidOperationException($"{nameof(InitializeComms)} has not been called for {Serial}.");

    /// <summary>
    /// Opens the port, runs the operation and closes the port, one operation at a time.
    /// </summary>
    /// <param name="operation">The operation to run on the open port.</param>
    /// <param name="portNotOpened">Gives the result when the port cannot be opened.</param>
    private async Task<T> UseCommsAsync<T>(Func<IXdOnePlusComms, Task<T>> operation, Func<T> portNotOpened)
    {
        IXdOnePlusComms comms = Comms;
        await _commsLock.WaitAsync();
        try
        {
            if (!comms.Open(ComPort))
            {
                return portNotOpened();
            }

            try
            {
                return await operation(comms);
            }
            finally
            {
                comms.Close();
            }
        }
        finally
        {
            _commsLock.Release();
        }
    }

    private T ThrowPortNotOpened<T>() => throw new IOException($"The port '{ComPort}' of {Serial} could not be opened.");

    private float FromDeviceUnits(float value) => Units == Units.mg_m3 ? value / 1000 : value;

    private float ToDeviceUnits(float value) => Units == Units.mg_m3 ? value * 1000 : value;

    private static int Percentage(uint progress, uint count) => count == 0 ? 0 : (int)Math.Min(100, progress * 100UL / count);

    private void OnTelemetryDownloadProgress(object? sender, uint progress)
    {
        TelemetryProgress = progress;
        TelemetryPercentage = Percentage(progress, TelemetryCount);
    }

    private void OnAlarmsDownloadProgress(object? sender, uint progress)
    {
        AlarmsProgress = progress;
        AlarmsPercentage = Percentage(progress, AlarmCount);
    }

    private void OnEventsDownloadProgress(object? sender, uint progress)
    {
        EventsProgress = progress;
        EventsPercentage = Percentage(progress, EventCount);
    }

    private void OnShiftSummariesDownloadProgress(object? sender, uint progress)
    {
        ShiftSummaryProgress = progress;
        ShiftSummaryPercentage = Percentage(progress, ShiftSummaryCount);
    }

    #endregion
}
