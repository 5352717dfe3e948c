/*
 * Shows a Fluent UI dialog for editing one XdOneDevice's settings, building its header, body and
 * footer by hand with RenderTreeBuilder. On initialization it loads COM ports, particle densities
 * and the option lists, and starts a five-second timer that reloads the COM port list. If the
 * device is connected it also pings it and reads its settings back. The inputs write straight into
 * Content as the user edits. Save validates the name, confirms a move away from the Default
 * material profile, stores the device, pushes the settings to a connected device, then reads them
 * back and publishes a Refresh message.
 */
using System.Linq.Expressions;
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Razor.Components;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace BreatheLite.Razor.Dialogs;

/// <summary>
/// The dialog service passes the device in as Content; Dispose stops the COM port timer when the
/// component is removed.
/// </summary>
public class SettingsDialog : ComponentBase, IDialogContentComponent<XdOneDevice>, IDisposable
{
    /// <summary>
    /// Every input binds to this object and mutates it as the user types, so edits are held on it
    /// whether or not Save is pressed.
    /// </summary>
    [Parameter] public XdOneDevice Content { get; set; } = null!;
    [CascadingParameter] public FluentDialog Dialog { get; set; } = null!;

    [Inject] private ILogger<SettingsDialog> logger { get; set; } = null!;
    [Inject] private IMessageHub messageHub { get; set; } = null!;
    [Inject] private IToastService toastService { get; set; } = null!;
    [Inject] private IAppNotificationService appNotificationService { get; set; } = null!;
    [Inject] private IFirmwareUpdateService firmwareUpdateService { get; set; } = null!;
    [Inject] private IParticleDensityService particleDensityService { get; set; } = null!;
    [Inject] private IAppSettingsService appSettingsService { get; set; } = null!;
    [Inject] private IDeviceService deviceService { get; set; } = null!;
    
    [Inject] private IDialogService DialogService { get; set; } = null!;
    
    
    
    
    /// <summary>
    /// Filled from particleDensityService on initialization and used both as the Material Profile
    /// options and to map Content.ParticleDensity back to a named entry.
    /// </summary>
    private List<ParticleDensity> particleDensities = [];
    private List<string> comPorts = [];
    private List<OperatingMode> operatingModes = [];
    /// <summary>
    /// Holds exactly two choices, µg/m³ and mg/m³, assigned in OnInitializedAsync before the first
    /// full render uses it.
    /// </summary>
    private IEnumerable<Units> units = null!;
    private List<PmSizes> pmSizes = [];
    private List<string> ComPorts = [];
    /// <summary>
    /// Fires every 5000 ms on a thread-pool thread, so its handler reaches the UI through
    /// InvokeAsync; it is created in OnInitializedAsync and torn down in Dispose.
    /// </summary>
    private System.Timers.Timer comPortTimer = null!;
    /// <summary>
    /// These threshold captions start in µg/m³ and are rewritten by UpdateLabels when the units
    /// change, so the next render shows the new unit.
    /// </summary>
    private string twaLabel = "TWA Threshold (μg/m³)";
    private string stelLabel = "STEL Threshold (μg/m³)";
    /// <summary>
    /// The density read at open time, after any device refresh; CheckMaterialProfile compares it
    /// with the current value to decide whether to ask for confirmation.
    /// </summary>
    private float originalParticleDensity = 0;

    /// <summary>
    /// Sequence numbers here are fixed literals, as Blazor's diffing expects; each of the three
    /// child fragments numbers its own content from zero.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogHeader>(0);
        builder.AddComponentParameter(1, "ShowDismiss", true);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderHeader);
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogBody>(3);
        builder.AddComponentParameter(4, "Style", "overflow-y: auto; overflow-x: hidden;");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(6);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    /// <summary>
    /// Produces a settings icon followed by a caption such as "Sensor A Settings" when Content.Name
    /// is "Sensor A".
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentStack>(0);
        builder.AddComponentParameter(1, "VerticalAlignment", VerticalAlignment.Center);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<FluentIcon<Icons.Regular.Size24.Settings>>(0);
            stack.AddComponentParameter(1, "Value", new Icons.Regular.Size24.Settings());
            stack.CloseComponent();

            stack.OpenComponent<FluentLabel>(2);
            stack.AddComponentParameter(3, "Typo", Typography.PaneHeader);
            stack.AddComponentParameter(4, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(0, Content.Name);
                label.AddContent(1, " Settings");
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Fields are shown in stages: the name always, the COM port picker only with auto detection
    /// off, and the device parameters only while the device is connected.
    /// </summary>
    private void RenderBody(RenderTreeBuilder builder)
    {
        // With no device, only a placeholder label is rendered and every other field is skipped.
        if (Content == null)
        {
            builder.OpenComponent<FluentLabel>(0);
            builder.AddComponentParameter(1, "ChildContent", TextFragment("Nothing to display..."));
            builder.CloseComponent();
            return;
        }

        // device name
        builder.OpenComponent<FluentTextField>(2);
        builder.AddComponentParameter(3, "Style", "width: 100%; margin-bottom: 10px;");
        builder.AddComponentParameter(4, "Name", "deviceName");
        builder.AddComponentParameter(5, "Label", "Name");
        builder.AddComponentParameter(6, "Minlength", 1);
        builder.AddComponentParameter(7, "Maxlength", 30);
        builder.AddComponentParameter(8, "Value", Content.Name);
        // The callback assigns the typed text to Content.Name directly; the 1–30 length limits
        // above are only attributes on the input, and the character rules are checked later by
        // ValidateDeviceSettings.
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Content.Name = value));
        builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<string>>)(() => Content.Name));
        builder.CloseComponent();

        // com port selection is only needed when auto detection is off
        if (!appSettingsService.AppSettings.AutoDetection)
        {
            // The options come from comPorts, which the timer refreshes, so ports plugged in while
            // the dialog is open show up within about five seconds.
            builder.OpenComponent<FluentSelect<string>>(11);
            builder.AddComponentParameter(12, "Style", "margin-bottom: 10px");
            builder.AddComponentParameter(13, "Width", "100%");
            builder.AddComponentParameter(14, "Label", "COM Port");
            builder.AddComponentParameter(15, "Items", comPorts);
            builder.AddComponentParameter(16, "Id", "comPortsListBox");
            builder.AddComponentParameter(17, "OptionText", (Func<string, string>)(p => p));
            builder.AddComponentParameter(18, "SelectedOption", Content.ComPort);
            builder.AddComponentParameter(19, "SelectedOptionChanged", EventCallback.Factory.Create<string>(this, value => Content.ComPort = value));
            builder.AddComponentParameter(20, "SelectedOptionExpression", (Expression<Func<string>>)(() => Content.ComPort));
            builder.CloseComponent();
        }

        // Settings below this point live on the device itself, so a disconnected device stops
        // here.
        if (!Content.Connected)
        {
            return;
        }

        // Each helper call gets its own outer sequence number and opens a region, so the helper
        // can reuse low sequence numbers without clashing.
        RenderInfoLabel(builder, 21, "Operating Mode", "OperatingModeIcon",
            TextFragment("Select device operating mode based on application."));
        RenderEnumSelect(builder, 22, "operatingModeListBox", null, operatingModes, Content.OperatingMode,
            value => Content.OperatingMode = value, () => Content.OperatingMode);

        RenderInfoLabel(builder, 23, "Alarm PM Size", "AlarmPmSizeIcon",
            TextFragment("Select the Particulate Measurement size that the device will alarm on."));
        RenderEnumSelect(builder, 24, "pmSizesListBox", null, pmSizes, Content.PmSize,
            value => Content.PmSize = value, () => Content.PmSize);

        // The selection callback is a no-op on purpose: the units switch goes through
        // OnUnitsChanged via the string ValueChanged callback, so labels and the device can be
        // updated together.
        RenderEnumSelect(builder, 25, "unitsListBox", "Units", units, Content.Units,
            _ => { }, () => Content.Units, OnUnitsChanged);

        RenderInfoLabel(builder, 26, "TWA Period (Minutes)", "TwaPeriodIcon",
            TextFragment("Set the Time Weighted Average (TWA) period to align with working requirements, up to 12 hours. The TWA is the value accumulated from the time the instrument is turned on till the time of the last minute average."));
        // Max 720 minutes is the 12-hour limit given in the tooltip; bounds are passed as strings
        // to the number field.
        RenderNumberField(builder, 27, "720", "1", Content.TwaPeriod,
            value => Content.TwaPeriod = value, () => Content.TwaPeriod);

        RenderInfoLabel(builder, 28, twaLabel, "TwaLabelIcon",
            TextFragment("Set the Time Weighted Average (TWA) Alarm Threshold based on permissible exposure limits. This is the value that the TWA alarm will trigger on once the exposure threshold is reached. Refer to local guidelines and legislation for recommended exposure limits."));
        // µg/m³ thresholds use one decimal place; mg/m³ values are a thousandth as large for the
        // same concentration, so the other branch keeps four decimals.
        if (Content.Units == Units.µg_m3)
        {
            RenderNumberField(builder, 29, "50000", "0", Content.TwaThreshold,
                value => Content.TwaThreshold = value, () => Content.TwaThreshold, "n1");
        }
        else
        {
            RenderNumberField(builder, 30, "50000", "0", Content.TwaThreshold,
                value => Content.TwaThreshold = value, () => Content.TwaThreshold, "n4", "4");
        }

        RenderInfoLabel(builder, 31, "STEL Period (Minutes)", "StelPeriodIcon",
            TextFragment("Set the Short Term Exposure Limit (STEL) period to align with working requirements, up to 15 minutes. An average is used to update the STEL value every minute, by adding to a running sum and dividing by the number of minutes in a 15 min period."));
        // The STEL period field accepts 1 to 60 minutes.
        RenderNumberField(builder, 32, "60", "1", Content.StelPeriod,
            value => Content.StelPeriod = value, () => Content.StelPeriod);

        RenderInfoLabel(builder, 33, stelLabel, "StelLabelIcon",
            TextFragment("Set the Short Term Exposure Limit (STEL) Alarm Threshold based on permissible exposure limits. This is the value that the STEL alarm will trigger on once the exposure threshold is reached. Refer to local guidelines and legislation for recommended exposure limits."));
        if (Content.Units == Units.µg_m3)
        {
            RenderNumberField(builder, 34, "50000", "0", Content.StelThreshold,
                value => Content.StelThreshold = value, () => Content.StelThreshold, "n1");
        }
        else
        {
            RenderNumberField(builder, 35, "50000", "0", Content.StelThreshold,
                value => Content.StelThreshold = value, () => Content.StelThreshold, "n4", "4");
        }

        RenderInfoLabel(builder, 36, "Log Rate (Seconds)", "LogRateIcon",
            TextFragment("Set the data log rate for the device. Max log period 60 seconds, minimum 10 seconds."));
        // Log rate is bounded to 10–60 seconds, matching the range stated in the tooltip.
        RenderNumberField(builder, 37, "60", "10", Content.LogRate,
            value => Content.LogRate = value, () => Content.LogRate);

        // Minimum shift time is shown only for the XdOnePlus model and ranges from 1 to 3600
        // seconds.
        if (Content.Model == XdOneModels.XdOnePlus)
        {
            RenderInfoLabel(builder, 38, "Minimum Shift Time (Seconds)", "MinimumShiftTimeIcon",
                TextFragment("Set the minimum shift time for the XD1+ in seconds."));
            RenderNumberField(builder, 39, "3600", "1", Content.MinimumShiftTime,
                value => Content.MinimumShiftTime = value, () => Content.MinimumShiftTime);
        }

        // This tooltip mixes plain text with a markup fragment so "Default" renders in italics.
        RenderInfoLabel(builder, 40, "Material Profile", "MaterialProfileIcon", tooltip =>
        {
            tooltip.AddContent(0, "Choose the dust profile that matches your environment. If unsure, select ");
            tooltip.AddMarkupContent(1, "<i>Default</i>.");
        });
        builder.OpenComponent<FluentSelect<ParticleDensity>>(41);
        builder.AddComponentParameter(42, "Width", "100%");
        builder.AddComponentParameter(43, "Items", particleDensities);
        builder.AddComponentParameter(44, "Id", "particleDensitiesListBox");
        builder.AddComponentParameter(45, "OptionText", (Func<ParticleDensity, string>)(p => p.Name));
        // Returns null when no density has exactly the device's value, and the select then shows
        // no selection.
        builder.AddComponentParameter(46, "SelectedOption", GetSelectedParticleDensity());
        builder.AddComponentParameter(47, "SelectedOptionChanged", EventCallback.Factory.Create<ParticleDensity>(this, OnParticleDensityChanged));
        // Like the enum selects and number fields, this is read-only while global settings are
        // turned on.
        builder.AddComponentParameter(48, "Disabled", appSettingsService.AppSettings.GlobalSettings);
        builder.CloseComponent();
    }

    /// <summary>
    /// Save runs the full validate, store and push sequence; Close only cancels the dialog and does
    /// not roll back edits already made to Content.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentButton>(0);
        builder.AddComponentParameter(1, "Appearance", Appearance.Accent);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddComponentParameter(3, "ChildContent", TextFragment("Save"));
        builder.CloseComponent();

        builder.OpenComponent<FluentButton>(4);
        builder.AddComponentParameter(5, "Appearance", Appearance.Neutral);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        builder.AddComponentParameter(7, "ChildContent", TextFragment("Close"));
        builder.CloseComponent();
    }

    /// <summary>
    /// AddContent writes text, not markup, so the string is HTML-encoded when rendered.
    /// </summary>
    private static RenderFragment TextFragment(string text) => fragment => fragment.AddContent(0, text);

    /// <summary>
    /// Renders a caption, an info icon and a tooltip anchored to that icon by iconId, so each
    /// iconId must be unique on the page.
    /// </summary>
    private static void RenderInfoLabel(RenderTreeBuilder builder, int sequence, string label, string iconId, RenderFragment tooltip)
    {
        // The region scopes the inner sequence numbers, letting every label start at zero while
        // sharing one parent builder.
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<FluentLabel>(0);
            stack.AddComponentParameter(1, "ChildContent", TextFragment(label));
            stack.CloseComponent();

            // The Id set here is the anchor the tooltip below looks up.
            stack.OpenComponent<FluentIcon<Icons.Regular.Size16.Info>>(2);
            stack.AddComponentParameter(3, "Id", iconId);
            stack.AddComponentParameter(4, "Value", new Icons.Regular.Size16.Info());
            stack.AddComponentParameter(5, "Color", Color.FillInverse);
            stack.CloseComponent();

            // The tooltip hides when the cursor leaves and is capped at 300px wide so long help
            // text wraps.
            stack.OpenComponent<FluentTooltip>(6);
            stack.AddComponentParameter(7, "MaxWidth", "300px");
            stack.AddComponentParameter(8, "Anchor", iconId);
            stack.AddComponentParameter(9, "HideTooltipOnCursorLeave", true);
            stack.AddComponentParameter(10, "Position", TooltipPosition.End);
            stack.AddComponentParameter(11, "ChildContent", tooltip);
            stack.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shared renderer for enum dropdowns: options show their display names, and valueChanged is an
    /// optional string-based callback used in place of or beside the typed selection callback.
    /// </summary>
    private void RenderEnumSelect<TOption>(RenderTreeBuilder builder, int sequence, string id, string? label,
        IEnumerable<TOption> items, TOption selected, Action<TOption> selectedChanged,
        Expression<Func<TOption>> selectedExpression, Func<string, Task>? valueChanged = null)
        where TOption : struct, Enum
    {
        // Opening a region lets this helper use sequences 0–11 no matter which outer sequence the
        // caller passes.
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentSelect<TOption>>(0);
        builder.AddComponentParameter(1, "Style", "margin-bottom: 10px");
        builder.AddComponentParameter(2, "Width", "100%");
        // Skipping sequence 3 when there is no label is fine because each remaining parameter
        // keeps its fixed number.
        if (label != null)
        {
            builder.AddComponentParameter(3, "Label", label);
        }
        builder.AddComponentParameter(4, "Items", items);
        builder.AddComponentParameter(5, "Id", id);
        // GetDisplayName gives the enum's display text, and OnUnitsChanged compares against that
        // same text to recognize mg/m³.
        builder.AddComponentParameter(6, "OptionText", (Func<TOption, string>)(p => p.GetDisplayName()));
        // While global settings are on, device-level choices are locked.
        builder.AddComponentParameter(7, "Disabled", appSettingsService.AppSettings.GlobalSettings);
        // Only the units select passes this callback; the other selects omit it.
        if (valueChanged != null)
        {
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        }
        builder.AddComponentParameter(9, "SelectedOption", selected);
        builder.AddComponentParameter(10, "SelectedOptionChanged", EventCallback.Factory.Create<TOption>(this, selectedChanged));
        builder.AddComponentParameter(11, "SelectedOptionExpression", selectedExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shared renderer for numeric inputs; format and decimals are optional attributes set only for
    /// threshold fields, and every field steps by 1.
    /// </summary>
    private void RenderNumberField<TValue>(RenderTreeBuilder builder, int sequence, string max, string min,
        TValue value, Action<TValue> valueChanged, Expression<Func<TValue>> valueExpression,
        string? format = null, string? decimals = null)
        where TValue : new()
    {
        // The region restarts sequence numbering so sequences 0–10 can be reused on every call.
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentNumberField<TValue>>(0);
        builder.AddComponentParameter(1, "Style", "width: 100%; margin-bottom: 10px;");
        // These are added as plain attributes, not component parameters, so they pass through to
        // the rendered element.
        if (format != null)
        {
            builder.AddAttribute(2, "format", format);
        }
        if (decimals != null)
        {
            builder.AddAttribute(3, "decimals", decimals);
        }
        // Bounds and step are strings, so the caller supplies them as text such as "720" and "1".
        builder.AddComponentParameter(4, "Max", max);
        builder.AddComponentParameter(5, "Min", min);
        builder.AddComponentParameter(6, "Step", "1");
        builder.AddComponentParameter(7, "Disabled", appSettingsService.AppSettings.GlobalSettings);
        builder.AddComponentParameter(8, "Value", value);
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<TValue>(this, valueChanged));
        builder.AddComponentParameter(10, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Order matters: option lists and the timer come first, then the device is refreshed if
    /// connected, and only then is originalParticleDensity captured so it reflects the device's
    /// current value.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // get com ports
        await GetComPortsAsync();
        
        // These densities fill the Material Profile select and supply the Default entry used by
        // CheckMaterialProfile.
        particleDensities = await particleDensityService.GetAsync();

        // display operating modes
        DisplayOperatingModes();

        // get units
        units = new List<Units>
        {
            Units.µg_m3,
            Units.mg_m3
        };
        
        // get pm sizes
        pmSizes = Enum.GetValues(typeof(PmSizes)).Cast<PmSizes>().ToList();
        
        // remove pm10 from selection list
        pmSizes.Remove(PmSizes.PM10);
        
        // create com port timer
        comPortTimer = new(5000);
        // The handler is detached in Dispose before the timer is disposed, so no tick runs against
        // a removed component.
        comPortTimer.Elapsed += ComPortTimeElapsed;
        comPortTimer.Start();

        // The null check keeps the device-specific steps from running when no device was passed
        // in.
        if (Content != null)
        {

            if (Content.Connected)
            {
                // Reads live values from the device, replacing what Content held when the dialog
                // opened.
                await GetDeviceSettingsAsync();
            }

            // Store the original particle density so we can warn the user of any changes made
            originalParticleDensity = Content.ParticleDensity;

            // update labels
            UpdateLabels(Content.Units);
        }
    }

    /// <summary>
    /// Pings before reading: on success it reloads settings, stores them without further device
    /// calls and publishes Refresh; on failure it marks Content as disconnected and shows an error
    /// toast.
    /// </summary>
    private async Task GetDeviceSettingsAsync()
    {
        if (Content != null)
        {
            // A failed ping sends control to the else branch, which also hides the connected-only
            // fields on the next render.
            if (await Content.PingDeviceAsync())
            {
                await Content.GetDeviceSettingsAsync();
                // Saves the freshly read settings so the stored device list matches the hardware.
                await deviceService.UpdateAsync(Content, false);
                
                // refresh the display
                messageHub.Publish(new Message(MessageType.Refresh));
            }
            else
            {
                // Flipping Connected here changes what RenderBody shows on the next render.
                Content.Connected = false;
                toastService.ShowError($"Could not get the device stats and settings for {Content.Name}, please try again.");
            }
        }
    }

    /// <summary>
    /// Runs on Save: validate, confirm any profile change, store, push to a connected device with
    /// success or error notification, then read back and refresh; any exception is logged and shown
    /// as a toast.
    /// </summary>
    private async Task SaveAsync()
    {
        try
        {
            if (Content != null)
            {
                // validate device settings
                if (!ValidateDeviceSettings())
                {
                    // An invalid name stops the save before anything is stored or sent;
                    // ValidateDeviceSettings has already shown the reason.
                    return;
                }
                
                // check material profile
                if (!await CheckMaterialProfile())
                {
                    return;
                }

                // update the list db
                await deviceService.UpdateAsync(Content, false);

                // set settings if device is connected
                if (Content.Connected)
                {
                    // Stores the result as an app notification and also shows a toast, so the
                    // outcome survives after the toast disappears.
                    if (await Content.SetDeviceSettingsAsync())
                    {
                        // add notification
                        await appNotificationService.AddAsync(new AppNotification(
                            Content.Serial,
                            NotificationType.Success,
                            "Device Settings Updated",
                            $"The device settings for <b>{Content.Name}</b> have been updated successfully.")
                        );
                        
                        toastService.ShowSuccess($"{Content.Name} settings have been updated.");
                    }
                    else
                    {
                        // add notification
                        await appNotificationService.AddAsync(new AppNotification(
                            Content.Serial,
                            NotificationType.Error,
                            "Device Settings Update Error",
                            $"There was an error updating the device settings for <b>{Content.Name}</b>. Please try again.")
                        );
                        
                        toastService.ShowError($"There was an error updating {Content.Name} device settings, please try again.");                       
                    }
                }

                // GET settings from the device
                await GetDeviceSettingsAsync();

                // update the UI
                await InvokeAsync(StateHasChanged);
                
                // refresh the display
                messageHub.Publish(new Message(MessageType.Refresh));
            }
            else
            {
                toastService.ShowWarning("Please select a device to update.");
            }
        }
        catch (Exception e)
        {
            // Errors from storing, device calls or notifications all end here, and the message is
            // also shown to the user.
            logger.LogError(e, "Settings.SaveAsync");
            toastService.ShowError($"An error has occurred: {e.Message}");
        }
    }

    /// <summary>
    /// Runs when the units select changes its value string; it picks mg/m³ only when that string
    /// equals mg/m³'s display name, otherwise µg/m³, and ignores the event if nothing changed.
    /// </summary>
    private async Task OnUnitsChanged(object args)
    {
        try
        {
            if (Content != null && args != null)
            {
                // Example: a value of mg/m³'s display name gives mg_m3; any other text, including
                // an unexpected one, falls back to µg_m3.
                var selectedUnits = args.ToString() == Units.mg_m3.GetDisplayName() ? Units.mg_m3 : Units.µg_m3;
                
                // Returning early avoids relabeling and calling UnitsChanged when the same units
                // are picked again.
                if (Content.Units == selectedUnits)
                {
                    return;
                }
                
                // update labels
                UpdateLabels(selectedUnits);
                
                // Labels are updated first, then Content is changed and notified, and the rerender
                // shows both the new captions and the matching threshold format.
                Content.Units = selectedUnits;
                Content.UnitsChanged();
                
                // The rerender swaps the threshold fields between the one-decimal and four-decimal
                // layouts.
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "SettingsDialog.OnUnitsChanged");
            toastService.ShowError(e.Message);
        }
    }
    
    /// <summary>
    /// Asks for confirmation only when the dialog opened on the Default density and the current
    /// value differs; other changes, or a list with no Default entry, return true without asking.
    /// </summary>
    private async Task<bool> CheckMaterialProfile()
    {
        // Find the density object that represents the default
        var defaultDensity = particleDensities.FirstOrDefault(p => p.Name == "Default");
    
        // Check if the original particle density was the default and if it has now been changed by the user
        if (Content.ParticleDensity != defaultDensity?.Value && originalParticleDensity == defaultDensity?.Value)
        {
            // Show the warning modal if the user changes from the default particle density
            var dialog = await DialogService.ShowConfirmationAsync(
                "Are you sure you want to change the default material profile?", 
                "Yes", 
                "No", 
                "Material Profile Warning");

            // Waits for the user's answer; choosing No or dismissing the dialog counts as
            // cancelled, so Save stops before storing.
            var result = await dialog.Result;
        
            // If the user cancels, exit early
            return !result.Cancelled;
        }

        // Example: with no "Default" entry, defaultDensity?.Value is null, original == null is
        // false, and the method returns true without asking.
        return true;
    }

    /// <summary>
    /// Builds the operating mode options from every enum value except Live.
    /// </summary>
    private void DisplayOperatingModes()
    {
        try
        {
            // Get the list of all modes
            operatingModes = Enum.GetValues(typeof(OperatingMode)).Cast<OperatingMode>().ToList();
            
            // Remove Live mode
            operatingModes.Remove(OperatingMode.Live);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Index.DisplayOperatingModes");
            toastService.ShowError(e.Message);
        }
    }

    /// <summary>
    /// Only µg/m³ gets the microgram captions; any other units value gets the mg/m³ captions.
    /// </summary>
    private void UpdateLabels(Units units)
    {
        stelLabel = units == Units.µg_m3 ? $"STEL Threshold (μg/m³)" :  $"STEL Threshold (mg/m³)";
        twaLabel = units == Units.µg_m3 ? $"TWA Threshold (μg/m³)" :  $"TWA Threshold (mg/m³)";
    }
    
    /// <summary>
    /// Cancels the dialog; edits already written to Content are left as they are.
    /// </summary>
    private async Task CancelAsync() => await Dialog.CancelAsync();

    /// <summary>
    /// Called once on initialization and then on each timer tick; InvokeAsync brings the rerender
    /// back to the renderer's context because ticks arrive on a thread-pool thread.
    /// </summary>
    private async Task GetComPortsAsync()
    {
        try
        {
            // get the comp port from each device
            comPorts = Content.GetComPorts();

            // update the UI
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception e)
        {
            // Failures are logged and shown as a toast rather than rethrown, so a bad tick does
            // not stop later ticks.
            logger.LogError(e, "Index.GetComPorts");
            toastService.ShowError($"An error has occurred: {e.Message}");
        }
    }

    /// <summary>
    /// Returns false and shows an error listing the disallowed characters when Content.IsValid()
    /// rejects the device.
    /// </summary>
    private bool ValidateDeviceSettings()
    {
        if (!Content.IsValid())
        {
            toastService.ShowError($"The device was not updated, please enter a valid device name that does not " +
                                   $"contain any of these character <, >, :, /, \\, |, ?, *, \", .");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Matches by exact float equality on Value, so a density that differs even slightly from every
    /// entry leaves the select empty.
    /// </summary>
    private ParticleDensity? GetSelectedParticleDensity()
    {
        return particleDensities.FirstOrDefault(p => p.Value == Content.ParticleDensity);
    }

    /// <summary>
    /// A null selection is ignored, so Content keeps its previous density.
    /// </summary>
    private void OnParticleDensityChanged(ParticleDensity selectedDensity)
    {
        if (selectedDensity != null)
        {
            Content.ParticleDensity = selectedDensity.Value;
        }
    }

    /// <summary>
    /// Stops the timer, detaches the handler and disposes it, in that order, so no tick fires after
    /// the component is gone.
    /// </summary>
    public void Dispose()
    {
        // stop timer
        comPortTimer.Stop();
        comPortTimer.Elapsed -= ComPortTimeElapsed;
        comPortTimer.Dispose();
        
        // GC
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// async void is required by the Elapsed event signature; exceptions therefore have to be
    /// caught here because the timer cannot observe them.
    /// </summary>
    private async void ComPortTimeElapsed(object? source, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            await GetComPortsAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Index.ComPortTimeElapsed");
            toastService.ShowError(ex.Message);
        }
    }
}
