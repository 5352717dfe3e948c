/*
 * Shows one device as a tile and keeps its connection, battery, compliance and firmware indicators
 * current while driving the device's operations. Device state flows into the indicator fields
 * through RefreshAsync, which runs on parameter changes, after user actions and on each tick of a
 * per-instance periodic timer. That timer loop, started only when a device is present at
 * initialisation, fetches stats, can push global settings, and downloads and stores telemetry,
 * alarms, events and shift summaries before clearing device memory. Every operation first passes
 * DeviceIsBusy, and Dispose stops the timer, cancels the shared token and drops the message hub
 * subscription.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Services;
using BreatheLite.Razor.Dialogs;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;
using Microsoft.FluentUI.AspNetCore.Components.Components.Tooltip;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24;
using XdOnePlusComms.Enums;

namespace BreatheLite.Razor.Templates;

public partial class DeviceTemplate
{
    #region Constants

    /// <summary>
    /// Hex colours shared by every indicator: green for good, orange for warning, red for bad.
    /// </summary>
    private const string colourGreen = "#20c997";
    private const string colourOrange = "#fd7e14";
    private const string colourRed = "#dc3545";

    #endregion

    #region Injects

    [Inject]
    private ITooltipService TooltipService { get; set; } = null!;
    [Inject]
    private IAppNotificationService appNotificationService { get; set; } = null!;
    [Inject]
    private ILogger<DeviceTemplate> logger { get; set; } = null!;
    [Inject]
    private IMessageHub messageHub { get; set; } = null!;
    [Inject]
    private IDeviceSettingsTemplateService deviceSettingsTemplateService { get; set; } = null!;
    [Inject]
    private ILiveService liveService { get; set; } = null!;
    [Inject]
    private IToastService toastService { get; set; } = null!;
    [Inject]
    private IDialogService DialogService { get; set; } = null!;
    [Inject]
    private ITelemetryRecordService telemetryRecordService { get; set; } = null!;
    [Inject]
    private IDeviceEventService deviceEventService { get; set; } = null!;
    [Inject]
    private IShiftSummaryService shiftSummaryService { get; set; } = null!;
    [Inject]
    private IAlarmService alarmService { get; set; } = null!;
    [Inject]
    private ITelemetryService telemetryService { get; set; } = null!;
    [Inject]
    private IDeviceService deviceService { get; set; } = null!;
    [Inject]
    private IAppSettingsService appSettingsService { get; set; } = null!;
    [Inject]
    private IFirmwareUpdateService firmwareUpdateService { get; set; } = null!;

    #endregion

    #region Parameters

    /// <summary>
    /// Every method guards against a null Device, and the communication timer loop starts only if
    /// Device is set when the component initialises.
    /// </summary>
    [Parameter] public XdOneDevice? Device { get; set; }

    #endregion

    #region Variables

    private FluentMenuButton menuButton = new();
    private bool open = false;
    private string deviceImageId = string.Empty;
    private string deviceImageIcon = string.Empty;
    private string deviceImageClass = string.Empty;

    private Icon? connectIcon;
    private Icon? batteryIcon;
    private Icon? complianceIcon;

    private string connectionId = string.Empty;
    /// <summary>
    /// The indicators start red, except compliance, which starts green, until the first
    /// RefreshAsync sets them from the device.
    /// </summary>
    private string connectColour = colourRed;
    private string connectTooltip = string.Empty;
    /// <summary>
    /// Element ids built by SetIds from the device serial, so tiles for devices with different
    /// serials get distinct ids.
    /// </summary>
    private string batteryId = string.Empty;
    private string batteryColour = colourRed;
    private string complianceId = string.Empty;
    private string complianceColour = colourGreen;
    private string complianceTooltip = string.Empty;
    private string firmwareId = string.Empty;

    /// <summary>
    /// Token returned by Subscribe and needed by Dispose to unsubscribe.
    /// </summary>
    private Guid messageHubSubscription = Guid.Empty;
    private Random random = new();

    /// <summary>
    /// The timer, the task running its loop and the token source that cancels both the loop and
    /// in-flight downloads all live for the component's lifetime and are released in Dispose.
    /// </summary>
    private PeriodicTimer? _commsTimer;
    private Task? _commsTimerTask;
    private CancellationTokenSource _cts = new();

    #endregion

    #region Methods

    protected override async Task OnInitializedAsync()
    {
        // Hub messages only trigger a re-render here; they do not recompute the indicator fields.
        messageHubSubscription = messageHub.Subscribe<Message>(async void (message) => await RefreshAsync(message));
        // A fresh token source replaces the field initialiser so the loop and downloads share the
        // token that Dispose cancels.
        _cts = new CancellationTokenSource();
        // Random.Next excludes the upper bound, so each instance ticks every 30 to just under 40
        // seconds, e.g. 34512 ms, and tiles do not all poll at the same moment.
        int interval = random.Next(30000, 40000);
        _commsTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(interval));

        if (Device != null)
        {
            SetIds();
            await RefreshAsync();
            // The task is stored but not awaited, so initialisation finishes while the loop keeps
            // running in the background.
            _commsTimerTask = RunCommsTimerAsync(_cts.Token);
        }
    }

    /// <summary>
    /// This also runs right after OnInitializedAsync on the first render, so the indicators are
    /// recomputed a second time then.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Device != null)
        {
            await RefreshAsync();
        }
    }

    private void SetIds()
    {
        if (Device != null)
        {
            batteryId = Device.Serial + "Battery";
            connectionId = Device.Serial + "Connection";
            complianceId = Device.Serial + "Compliance";
            firmwareId = Device.Serial + "Firmware";
            deviceImageId = Device.Serial + "Image";
        }
    }

    /// <summary>
    /// A connected device shows its icon path with every "Disabled" removed. A disconnected one
    /// gets "Disabled" inserted before the last four characters, so "a.svg" becomes
    /// "aDisabled.svg". Icon must be at least four characters long for Insert to succeed.
    /// </summary>
    private void SetDeviceImage()
    {
        if (Device != null)
        {
            if (Device.Connected)
            {
                deviceImageIcon = Device.Icon.Replace("Disabled", "");
                deviceImageClass = "bounce-image";
            }
            else
            {
                deviceImageIcon = Device.Icon.Insert(Device.Icon.Length - 4, "Disabled");
                deviceImageClass = "fade-in-image";
            }
        }
    }

    /// <summary>
    /// Picks one of four connection states. Connected with items pending and no download running
    /// shows red with a down arrow, e.g. "Connected: 12 items need to be downloaded". Connected and
    /// downloading shows green sync. Connected with nothing pending shows green plugged.
    /// Disconnected shows red unplugged.
    /// </summary>
    private void SetConnectIcon()
    {
        if (Device != null)
        {
            if (Device.Connected)
            {
                if (Device.TotalCount > 0 && !Device.IsDownloading)
                {
                    connectIcon = new ArrowCircleDown();
                    connectColour = colourRed;
                    connectTooltip = $"Connected: {Device.TotalCount} items need to be downloaded";
                }
                else if (Device.TotalCount > 0 && Device.IsDownloading)
                {
                    connectIcon = new CloudSync();
                    connectColour = colourGreen;
                    connectTooltip = $"Downloading Data: {Device.TotalCount} items";
                }
                else
                {
                    connectIcon = new PlugConnected();
                    connectColour = colourGreen;
                    connectTooltip = "Connected";
                }
            }
            else
            {
                connectIcon = new PlugDisconnected();
                connectColour = colourRed;
                connectTooltip = "Disconnected";
            }
        }
    }

    private void SetBatteryIcon()
    {
        if (Device != null)
        {
            // The level is bucketed by tens: 100 maps to Battery10, 45 to Battery4, and anything
            // below 10, or outside 0 to 100, to BatteryWarning.
            short batteryLevel = Convert.ToInt16(Device.BatteryLevel);
            batteryIcon = batteryLevel switch
            {
                100 => new Battery10(),
                >= 90 and < 100 => new Battery9(),
                >= 80 and < 90 => new Battery8(),
                >= 70 and < 80 => new Battery7(),
                >= 60 and < 70 => new Battery6(),
                >= 50 and < 60 => new Battery5(),
                >= 40 and < 50 => new Battery4(),
                >= 30 and < 40 => new Battery3(),
                >= 20 and < 30 => new Battery2(),
                >= 10 and < 20 => new Battery1(),
                _ => new BatteryWarning(),
            };

            // Colour bands are separate from the icon buckets: 70 and above is green, 40 to 69 is
            // orange, and below 40 is red, so 45 is orange with Battery4.
            batteryColour = batteryLevel switch
            {
                >= 70 => colourGreen,
                >= 40 and < 70 => colourOrange,
                _ => colourRed,
            };
        }
    }

    /// <summary>
    /// Maps days until compliance is due. Above 30 is green, e.g. "31 days". 2 to 30 is orange.
    /// Exactly 1 is orange with the singular "1 day". Zero or negative is a red warning with "Now".
    /// The Icon cast gives the switch arms a common tuple type.
    /// </summary>
    private void SetComplianceIcon()
    {
        if (Device != null)
        {
            int daysToDue = Device.GetComplianceCountdown();

            (complianceIcon, complianceColour, complianceTooltip) = Device.GetComplianceCountdown() switch
            {
                > 30 => (new ClipboardCheckmark(), colourGreen, $"{daysToDue} days"),
                > 1 => (new ClipboardCheckmark(), colourOrange, $"{daysToDue} days"),
                1 => (new ClipboardCheckmark(), colourOrange, $"{daysToDue} day"),
                _ => ((Icon)new Warning(), colourRed, "Now"),
            };
        }
    }

    /// <summary>
    /// Recomputes every indicator from the current Device and re-checks firmware availability.
    /// Callers must ensure Device is not null. InvokeAsync is needed because the timer loop calls
    /// this from a thread-pool thread, not the renderer's context.
    /// </summary>
    private async Task RefreshAsync()
    {
        SetDeviceImage();
        SetConnectIcon();
        SetBatteryIcon();
        SetComplianceIcon();
        Device!.FirmwareUpdateAvailable = firmwareUpdateService.IsUpdateAvailable(Device.Model, Device.FirmwareVersion);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Handler for hub messages. Only Device-type messages re-render, using the fields as they
    /// stand.
    /// </summary>
    private async Task RefreshAsync(Message message)
    {
        if (message.MessageType == MessageType.Device)
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Each dialog opener passes the device as the dialog's content, shows a modal that the overlay
    /// cannot dismiss, and turns any exception into a log entry and an error toast.
    /// </summary>
    private async Task OpenSettingsDialogAsync()
    {
        try
        {
            if (Device != null && !DeviceIsBusy())
            {
                await DialogService.ShowDialogAsync<SettingsDialog>(Device, new DialogParameters
                {
                    PrimaryAction = "Yes",
                    PrimaryActionEnabled = true,
                    SecondaryAction = "No",
                    Width = "500px",
                    TrapFocus = true,
                    Modal = true,
                    PreventDismissOnOverlayClick = true,
                    ShowDismiss = false,
                });
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error opening settings dialog for device {DeviceName}", Device?.Name);
            toastService.ShowError("An error occurred while trying to open the settings dialog, please try again.");
        }
    }
    private async Task OpenImportVideoDialogAsync()
    {
        try
        {
            if (Device != null && !DeviceIsBusy())
            {
                await DialogService.ShowDialogAsync<VideoLibraryDialog>(Device, new DialogParameters
                {
                    PrimaryAction = "Yes",
                    PrimaryActionEnabled = true,
                    SecondaryAction = "No",
                    Width = "75vw",
                    TrapFocus = true,
                    Modal = true,
                    PreventDismissOnOverlayClick = true,
                    ShowDismiss = false,
                });
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error opening video library dialog for device {DeviceName}", Device?.Name);
            toastService.ShowError("An error occurred while trying to open the video library dialog, please try again.");
        }
    }

    private async Task OpenDataDownloadDialogAsync()
    {
        try
        {
            if (Device != null && !DeviceIsBusy())
            {
                await DialogService.ShowDialogAsync<DataDownloadDialog>(Device, new DialogParameters
                {
                    PrimaryAction = "Yes",
                    PrimaryActionEnabled = true,
                    SecondaryAction = "No",
                    Width = "600px",
                    TrapFocus = true,
                    Modal = true,
                    PreventDismissOnOverlayClick = true,
                    ShowDismiss = false,
                });
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error opening data download dialog for device {DeviceName}", Device?.Name);
            toastService.ShowError("An error occurred while trying to open the data download dialog, please try again.");
        }
    }

    /// <summary>
    /// Models other than XdOne that are connected have their settings read before bootloader mode
    /// and written back only after a successful update. Bootloader mode is switched off on every
    /// path, including exceptions. While it is on, DeviceIsBusy blocks other operations, including
    /// the timer loop.
    /// </summary>
    private async Task OpenFirmwareUpdateDialogAsync()
    {
        try
        {
            if (Device is not null && !DeviceIsBusy())
            {
                // Get the device parameters
                if (Device.Model != XdOneModels.XdOne && Device.Connected)
                {
                    await Device.GetDeviceSettingsAsync();
                }

                // Set the device to bootloader mode
                Device!.SetBootloaderMode(true);
                var dialog = await DialogService.ShowDialogAsync<FirmwareDialog>(Device, new DialogParameters
                {
                    PrimaryAction = "Yes",
                    PrimaryActionEnabled = true,
                    SecondaryAction = "No",
                    Width = "600px",
                    TrapFocus = true,
                    Modal = true,
                    PreventDismissOnOverlayClick = true,
                    ShowDismiss = false,
                });

                var result = await dialog.Result;
                // Success means the dialog closed with a data value that is the boolean true.
                // Cancel or any other value skips the settings write and the success toast.
                if (result is not null && result.Data is not null && result.Data is bool success and true)
                {
                    Device.SetBootloaderMode(false);
                    if (Device.Model != XdOneModels.XdOne && Device.Connected)
                    {
                        await Device.SetDeviceSettingsAsync();
                    }

                    toastService.ShowSuccess($"Firmware update successful for {Device.Name}.");
                }

                Device.SetBootloaderMode(false);
            }
        }
        catch (Exception ex)
        {
            // Clearing bootloader mode before logging keeps the device usable after a failed
            // dialog.
            Device!.SetBootloaderMode(false);
            logger.LogError(ex, "Error opening firmware update dialog for device {DeviceName}", Device?.Name);
            toastService.ShowError("An error occurred while trying to open the firmware update dialog, please try again.");
        }
    }

    private async Task OpenComplianceCheckDialogAsync()
    {
        try
        {
            if (Device != null && !DeviceIsBusy())
            {
                await DialogService.ShowDialogAsync<ComplianceCheckDialog>(Device, new DialogParameters
                {
                    PrimaryAction = "Yes",
                    PrimaryActionEnabled = true,
                    SecondaryAction = "No",
                    Width = "600px",
                    TrapFocus = true,
                    Modal = true,
                    PreventDismissOnOverlayClick = true,
                    ShowDismiss = false,
                });
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error opening compliance check dialog for device {DeviceName}", Device?.Name);
            toastService.ShowError("An error occurred while trying to open the compliance check dialog, please try again.");
        }
    }

    private async Task IdentifyAsync()
    {
        if (Device != null && !DeviceIsBusy())
        {
            await Device.IdentifyDeviceAsync();
        }
    }

    /// <summary>
    /// Refreshes device statistics such as TotalCount and battery. It is skipped silently when
    /// disconnected or busy.
    /// </summary>
    private async Task GetDeviceStats()
    {
        if (Device is not null && Device.Connected && !DeviceIsBusy())
        {
            await Device.GetStatsAsync();
        }
    }

    /// <summary>
    /// The order matters: the global template is first applied to the device model, then persisted,
    /// then written to the device. The return value is the device write result, or false when
    /// global settings are off.
    /// </summary>
    private async Task<bool> UpdatedDeviceSettingsWithGlobalSettings()
    {
        if (Device is not null && appSettingsService.AppSettings.GlobalSettings)
        {
            logger.LogInformation("Pushing global settings to device {DeviceName}", Device.Name);
            await deviceSettingsTemplateService.UpdateDeviceWithGlobalSettingsAsync(Device);
            await deviceService.UpdateAsync(Device, false);
            return await Device.SetDeviceSettingsAsync();
        }

        return false;
    }

    private async Task ConnectAsync()
    {
        if (Device != null && !DeviceIsBusy())
        {

            // A successful ping marks the device connected and persists it. Stats are then fetched
            // before RefreshAsync, so the indicators reflect the pending count and battery rather
            // than stale values.
            if (await Device.PingDeviceAsync())
            {
                Device.Connected = true;
                await deviceService.UpdateAsync(Device, false);
                await GetDeviceStats();
                await RefreshAsync();
            }
            else
            {
                toastService.ShowError($"An error occurred whilst trying to connect to {Device.Name}, please try again");
            }
        }
    }

    private async Task ArchiveAsync()
    {
        if (Device != null && !DeviceIsBusy())
        {
            // The archive proceeds only when the confirmation is not cancelled.
            var dialog = await DialogService.ShowConfirmationAsync($"Are you sure you want to archive {Device.Name}?", "Yes", "No", $"Archive Device");
            var dialogResult = await dialog.Result;
            if (dialogResult.Cancelled)
            {
                return;
            }

            Device.Archived = true;
            // A positive return from UpdateAsync counts as success. Publishing a Device message
            // then lets every subscriber, including other tiles, re-render.
            var result = await deviceService.UpdateAsync(Device, Device.Archived);
            if (result > 0)
            {
                logger.LogInformation("Device {DeviceName} archived", Device.Name);
                await appNotificationService.AddAsync(new AppNotification(Device.Serial, NotificationType.Device, "Device Archived", $"Device {Device.Name} has been archived."));
                toastService.ShowSuccess($"{Device.Name} has been archived.");
                messageHub.Publish(new Message(MessageType.Device));
            }
            else
            {
                toastService.ShowError($"An error occurred whilst trying to archive {Device.Name}, please try again");
            }
        }
    }

    private async Task ClearDataAsync()
    {
        if (Device != null && !DeviceIsBusy())
        {
            var dialog = await DialogService.ShowConfirmationAsync($"Are you sure you want to clear all data for {Device.Name}?", "Yes", "No", $"Clear Data?");
            var dialogResult = await dialog.Result;
            if (!dialogResult.Cancelled)
            {
                // After a successful clear, stats and indicators are reloaded so the pending count
                // drops. A failed clear shows no message.
                var result = await Device.ClearMemoryAsync(MemoryType.All);
                if (result)
                {
                    toastService.ShowSuccess($"{Device.Name} data has been cleared.");
                    await GetDeviceStats();
                    await RefreshAsync();
                }
            }
        }
    }

    /// <summary>
    /// Returns true, and usually tells the user why, when an operation must not run. A null device
    /// counts as busy. A running download and live logging of this serial each show an error toast.
    /// Bootloader mode only logs a warning. Because of the toasts, each caller that checks,
    /// including every timer tick, can raise a new message.
    /// </summary>
    private bool DeviceIsBusy()
    {
        if (Device is null)
        {
            return true;
        }

        if (Device.IsDownloading)
        {
            toastService.ShowError("The device is currently downloading data, please wait until the download is complete before trying again.");
            return true;
        }

        if (liveService.IsLogging && liveService.Device.Serial == Device.Serial)
        {
            toastService.ShowError("The device is currently, in live mode, please stop logging before trying again.");
            return true;
        }

        if (Device.InBootloaderMode)
        {
            logger.LogWarning("Device {DeviceName} is in bootloader mode. Skipping operation.", Device.Name);
            return true;
        }

        return Device.IsDownloading;
    }

    private async Task DownloadDataAsync()
    {
        // Runs only when automatic download is enabled in app settings. The message is HTML
        // because it becomes the notification body.
        if (Device is not null && appSettingsService.AppSettings.AutomaticDownload && !DeviceIsBusy())
        {
            System.Text.StringBuilder message = new($"Downloaded Data for <b>{Device.Name}</b>:<br>");

            // For each data type, the step counts as successful when the download status is not
            // Error. When items arrived, success is replaced by the store result. For example, a
            // status that is not Error with zero items is true and adds "Telemetry: 0".
            var (telemetryDownload, telemetryData) = await Device.DownloadTelemetryAsync(_cts.Token);
            var telemetryCount = telemetryData?.Count ?? 0;
            bool telemetryResult = telemetryDownload != Jalmebex.Particulates.Enums.Status.Error;
            if (telemetryCount > 0)
            {
                // Telemetry and shift summary stores report success as a count greater than zero,
                // while the alarm and event stores return a bool.
                telemetryResult = await telemetryService.InsertAsync(Device.Serial, telemetryData!) > 0;
            }
            message.AppendLine($"Telemetry: {telemetryCount}<br>");
            await InvokeAsync(StateHasChanged);

            var (alarmDownload, alarmData) = await Device.DownloadAlarmsAsync(_cts.Token);
            var alarmCount = alarmData?.Count ?? 0;
            var alarmsResult = alarmDownload != Jalmebex.Particulates.Enums.Status.Error;
            if (alarmCount > 0)
            {
                alarmsResult = await alarmService.InsertAsync(alarmData!, Device.Serial);
            }
            message.AppendLine($"Alarms: {alarmCount}<br>");
            // A render after each type lets the tile show progress between the longer downloads.
            await InvokeAsync(StateHasChanged);

            var (eventDownload, eventData) = await Device.DownloadEventsAsync(_cts.Token);
            var eventCount = eventData?.Count ?? 0;
            bool eventsResult = eventDownload != Jalmebex.Particulates.Enums.Status.Error;
            if (eventCount > 0)
            {
                eventsResult = await deviceEventService.InsertAsync(eventData!, Device.Serial);
            }
            message.AppendLine($"Events: {eventCount}<br>");
            await InvokeAsync(StateHasChanged);

            int shiftSummariesCount = 0;
            bool shiftSummariesResult = true;
            if (Device.Model == XdOneModels.XdOnePlus)
            {
                var (shiftDownload, shiftData) = await Device.DownloadShiftSummariesAsync(_cts.Token);
                shiftSummariesCount = shiftData?.Count ?? 0;
                shiftSummariesResult = shiftDownload != Jalmebex.Particulates.Enums.Status.Error;
                if (shiftSummariesCount > 0)
                {
                    shiftSummariesResult = await shiftSummaryService.InsertAsync(Device.Serial, shiftData!) > 0;
                }
                message.AppendLine($"Shift Summaries: {shiftSummariesCount}");
                await InvokeAsync(StateHasChanged);
            }

            // Device memory is cleared only when every download and store succeeded, so a failed
            // type is retried on a later tick rather than lost. Shift summaries apply only to the
            // XdOnePlus model and otherwise count as successful.
            if (telemetryResult && alarmsResult && eventsResult && shiftSummariesResult)
            {
                await Device.ClearMemoryAsync(MemoryType.All);
                await appNotificationService.AddAsync(new AppNotification(Device.Serial, NotificationType.Download, "Data Downloaded", message.ToString()));
            }
            else
            {
                await appNotificationService.AddAsync(new AppNotification(Device.Serial, NotificationType.DownloadError, "Data Download Error", message.ToString()));
            }

            // DataReceived is published whether or not the downloads succeeded.
            messageHub.Publish(new Message(MessageType.DataReceived));
        }
    }

    /// <summary>
    /// Each tick skips a device that live mode is logging or that is disconnected or busy.
    /// Otherwise it refreshes stats and indicators, can push global settings, downloads when items
    /// are pending, and announces a Device message. The work is awaited before the next wait, so
    /// ticks never overlap; PeriodicTimer holds at most one missed tick.
    /// </summary>
    private async Task RunCommsTimerAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (await _commsTimer!.WaitForNextTickAsync(cancellationToken))
            {
                if (liveService.IsLogging && liveService.Device?.Serial == Device?.Serial)
                {
                    continue;
                }

                if (Device == null || !Device.Connected || DeviceIsBusy())
                {
                    continue;
                }

                await Task.Run(async () =>
                {
                    try
                    {
                        // Stats come first so TotalCount is current when the download decision is
                        // made.
                        await GetDeviceStats();
                        await RefreshAsync();
                        if (appSettingsService.AppSettings.GlobalSettings)
                        {
                            await UpdatedDeviceSettingsWithGlobalSettings();
                        }

                        if (Device!.TotalCount > 0)
                        {
                            await DownloadDataAsync();
                            // Stats are fetched again after the download so the tile shows the
                            // reduced pending count.
                            await GetDeviceStats();
                            await RefreshAsync();
                        }

                        messageHub.Publish(new Message(MessageType.Device));
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps the loop alive after a failed tick. The tooltip
                        // refresh and render below still run.
                        logger.LogError(ex, "Error processing device communication for {DeviceName}", Device?.Name);
                    }

                    // Force tooltips to refresh
                    TooltipService.Refresh();
                    await InvokeAsync(StateHasChanged);
                }, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation from Dispose ends the loop through this path and is only logged at
            // debug level.
            logger.LogDebug("Device communication timer cancelled for {DeviceName}", Device?.Name);
        }
        catch (Exception ex)
        {
            // Any other exception escaping the loop ends it for this instance; it is logged and
            // not rethrown.
            logger.LogError(ex, "Critical error in device communication timer loop for {DeviceName}", Device?.Name);
        }
    }

    /// <summary>
    /// Disposing the timer makes a pending wait return false, and cancelling the token stops
    /// in-flight downloads. Unsubscribing with the stored id stops hub messages from re-rendering a
    /// disposed component.
    /// </summary>
    public void Dispose()
    {
        _commsTimer?.Dispose();
        _cts.Cancel();
        _cts.Dispose();
        messageHub.Unsubscribe(messageHubSubscription);
        GC.SuppressFinalize(this);
    }
    #endregion
}
