/*
 * Renders a settings dialog that edits application-wide flags and, when global settings are on, a
 * default device settings template. Checkbox bindings write directly into the object returned by
 * appSettingsService.AppSettings, while template fields write into a template taken from
 * deviceSettingsTemplateService. OnInitializedAsync loads the particle density list and the first
 * stored template, and builds the option lists for operating mode, PM size and units.
 * SaveSettingsAsync writes the template only when GlobalSettings is true, then saves the app
 * settings. On success it notifies the user, publishes RefreshSettings on the message hub and
 * closes the dialog with true; failures produce toasts, and a failed save also adds an error
 * notification.
 */
namespace BreatheLite.Razor.Dialogs
{
    using BreatheLite.Core.Enums;
    using BreatheLite.Core.Models;
    using BreatheLite.Core.Services;
    using Easy.MessageHub;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.CompilerServices;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Logging;
    using Microsoft.FluentUI.AspNetCore.Components;
    using Message = BreatheLite.Core.Models.Message;
    using MessageType = BreatheLite.Core.Enums.MessageType;
    using Microsoft.FluentUI.AspNetCore.Components.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Jalmebex.Particulates.Enums;
    using XdOnePlusComms.Enums;

    /// <summary>
    /// Dialog content hosted by the FluentUI dialog service through
    /// IDialogContentComponent&lt;AppSettings&gt;; it depends on the cascaded Dialog to close
    /// itself after a successful save.
    /// </summary>
    public class AppSettingsDialog : ComponentBase, IDialogContentComponent<AppSettings>
    {
        /// <summary>
        /// Cascaded from the hosting FluentDialog; SaveSettingsAsync calls CloseAsync on it, so
        /// this component must render inside a dialog for a successful save to complete.
        /// </summary>
        [CascadingParameter]
        public FluentDialog Dialog { get; set; } = default!;

        /// <summary>
        /// Supplied by the dialog service as the dialog's data, as
        /// IDialogContentComponent&lt;AppSettings&gt; requires.
        /// </summary>
        [Parameter]
        public AppSettings Content { get; set; } = default!;

        [Inject]
        private ITelemetryRecordService telemetryRecordService { get; set; } = default!;

        [Inject]
        private IAppSettingsService appSettingsService { get; set; } = default!;

        [Inject]
        private IAppNotificationService appNotificationService { get; set; } = default!;

        [Inject]
        private IMessageHub messageHub { get; set; } = default!;

        [Inject]
        private IToastService toastService { get; set; } = default!;

        /// <summary>
        /// Source of the stored templates: the first one returned is edited here, and UpdateAsync
        /// writes it back on save.
        /// </summary>
        [Inject]
        private IDeviceSettingsTemplateService deviceSettingsTemplateService { get; set; } = default!;

        /// <summary>
        /// Supplies the Material Profile options, loaded once in OnInitializedAsync.
        /// </summary>
        [Inject]
        private IParticleDensityService particleDensityService { get; set; } = default!;

        [Inject]
        private ILogger<AppSettingsDialog> logger { get; set; } = default!;

        /// <summary>
        /// Options for the Material Profile select; an entry is matched to the template through its
        /// Value, not by reference.
        /// </summary>
        private List<ParticleDensity> particleDensities = new List<ParticleDensity>();

        private List<string> comPorts = new List<string>();

        /// <summary>
        /// Every OperatingMode member except Live, filled by DisplayOperatingModes; empty if that
        /// method fails.
        /// </summary>
        private List<OperatingMode> operatingModes = new();

        /// <summary>
        /// Set to exactly two units in OnInitializedAsync; the threshold fields below switch label
        /// and limits on which of the two the template holds.
        /// </summary>
        private List<Units> units = default!;

        /// <summary>
        /// Every PmSizes member, filled in OnInitializedAsync.
        /// </summary>
        private List<PmSizes> pmSizes = new();

        /// <summary>
        /// The four threshold labels come in µg/mg pairs; the markup picks one of each pair from
        /// the template's Units.
        /// </summary>
        private string twaLabelUg = "TWA Threshold (μg/m³)";

        private string twaLabelMg = "TWA Threshold (mg/m³)";

        private string stelLabelUg = "STEL Threshold (μg/m³)";

        private string stelLabelMg = "STEL Threshold (mg/m³)";

        /// <summary>
        /// Starts as a new instance so the markup has an object to bind before OnInitializedAsync
        /// finishes; it is then replaced by the first stored template.
        /// </summary>
        private DeviceSettingsTemplate deviceSettingsTemplate = new DeviceSettingsTemplate();

        /// <summary>
        /// Lays out a vertical stack: app-setting checkboxes, an optional block of template fields,
        /// and a Save button. The integer passed to each builder call is a Blazor sequence number
        /// that the diffing algorithm uses to match frames between renders, so each one must stay
        /// constant for its call site; new elements need new unique numbers rather than renumbering
        /// existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<FluentDialogBody>(0);
            // Each nested component's content is passed as a RenderFragment delegate under the
            // ChildContent attribute, so the nesting of delegates mirrors the nesting of the UI.
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder2)
            {
                __builder2.OpenComponent<FluentStack>(2);
                __builder2.AddComponentParameter(3, "Orientation", RuntimeHelpers.TypeCheck(Orientation.Vertical));
                __builder2.AddAttribute(4, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder3)
                {
                    // Each checkbox uses the Value, ValueChanged and ValueExpression triple for
                    // two-way binding: ValueChanged assigns the new value to
                    // appSettingsService.AppSettings, and the EventCallback then re-renders this
                    // component, which is what shows or hides the conditional sections.
                    __builder3.OpenComponent<FluentCheckbox>(5);
                    __builder3.AddComponentParameter(6, "Label", "Automatic Device Discovery");
                    __builder3.AddComponentParameter(7, "Value", RuntimeHelpers.TypeCheck(appSettingsService.AppSettings.AutoDetection));
                    __builder3.AddComponentParameter(8, "ValueChanged", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (bool __value) => appSettingsService.AppSettings.AutoDetection = __value, appSettingsService.AppSettings.AutoDetection))));
                    __builder3.AddComponentParameter(9, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<bool>>>(() => appSettingsService.AppSettings.AutoDetection));
                    __builder3.CloseComponent();
                    // Automatic Download is offered only while discovery is on; unticking
                    // discovery hides this checkbox but leaves AutomaticDownload at its last
                    // value, which is still saved.
                    if (appSettingsService.AppSettings.AutoDetection)
                    {
                        __builder3.OpenComponent<FluentCheckbox>(10);
                        __builder3.AddComponentParameter(11, "Label", "Automatic Download");
                        __builder3.AddComponentParameter(12, "Value", RuntimeHelpers.TypeCheck(appSettingsService.AppSettings.AutomaticDownload));
                        __builder3.AddComponentParameter(13, "ValueChanged", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (bool __value) => appSettingsService.AppSettings.AutomaticDownload = __value, appSettingsService.AppSettings.AutomaticDownload))));
                        __builder3.AddComponentParameter(14, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<bool>>>(() => appSettingsService.AppSettings.AutomaticDownload));
                        __builder3.CloseComponent();
                    }
                    __builder3.OpenComponent<FluentCheckbox>(15);
                    __builder3.AddComponentParameter(16, "Label", "Check for Firmware Updates");
                    __builder3.AddComponentParameter(17, "Value", RuntimeHelpers.TypeCheck(appSettingsService.AppSettings.AutomaticallyCheckForFirmwareUpdates));
                    __builder3.AddComponentParameter(18, "ValueChanged", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (bool __value) => appSettingsService.AppSettings.AutomaticallyCheckForFirmwareUpdates = __value, appSettingsService.AppSettings.AutomaticallyCheckForFirmwareUpdates))));
                    __builder3.AddComponentParameter(19, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<bool>>>(() => appSettingsService.AppSettings.AutomaticallyCheckForFirmwareUpdates));
                    __builder3.CloseComponent();
                    // Whitespace markup between components; it affects spacing only.
                    __builder3.AddMarkupContent(20, "\n        ");
                    __builder3.OpenComponent<FluentCheckbox>(21);
                    __builder3.AddComponentParameter(22, "Label", "Show Timestamps on Video Chart");
                    __builder3.AddComponentParameter(23, "Value", RuntimeHelpers.TypeCheck(appSettingsService.AppSettings.ShowTimestampsOnVideoChart));
                    __builder3.AddComponentParameter(24, "ValueChanged", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (bool __value) => appSettingsService.AppSettings.ShowTimestampsOnVideoChart = __value, appSettingsService.AppSettings.ShowTimestampsOnVideoChart))));
                    __builder3.AddComponentParameter(25, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<bool>>>(() => appSettingsService.AppSettings.ShowTimestampsOnVideoChart));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(26, "\n        ");
                    __builder3.OpenComponent<FluentCheckbox>(27);
                    __builder3.AddComponentParameter(28, "Label", "Advanced Data Analysis Mode");
                    __builder3.AddComponentParameter(29, "Value", RuntimeHelpers.TypeCheck(appSettingsService.AppSettings.AdvancedAnalysisMode));
                    __builder3.AddComponentParameter(30, "ValueChanged", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (bool __value) => appSettingsService.AppSettings.AdvancedAnalysisMode = __value, appSettingsService.AppSettings.AdvancedAnalysisMode))));
                    __builder3.AddComponentParameter(31, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<bool>>>(() => appSettingsService.AppSettings.AdvancedAnalysisMode));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(32, "\n        ");
                    __builder3.OpenComponent<FluentCheckbox>(33);
                    __builder3.AddComponentParameter(34, "Label", "Use Global Settings");
                    __builder3.AddComponentParameter(35, "Value", RuntimeHelpers.TypeCheck(appSettingsService.AppSettings.GlobalSettings));
                    __builder3.AddComponentParameter(36, "ValueChanged", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (bool __value) => appSettingsService.AppSettings.GlobalSettings = __value, appSettingsService.AppSettings.GlobalSettings))));
                    __builder3.AddComponentParameter(37, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<bool>>>(() => appSettingsService.AppSettings.GlobalSettings));
                    __builder3.CloseComponent();
                    // GlobalSettings gates both this block of template fields and whether
                    // SaveSettingsAsync writes the template, so edits made here and then hidden by
                    // unticking the box are not saved.
                    if (appSettingsService.AppSettings.GlobalSettings)
                    {
                        __builder3.OpenComponent<FluentSelect<OperatingMode>>(38);
                        __builder3.AddComponentParameter(39, "Width", "100%");
                        __builder3.AddComponentParameter(40, "Label", "Operating Mode");
                        // OptionText renders each enum member through GetDisplayName rather than
                        // its raw name.
                        __builder3.AddComponentParameter(41, "Items", RuntimeHelpers.TypeCheck<IEnumerable<OperatingMode>>(operatingModes));
                        __builder3.AddComponentParameter(42, "Id", "operatingModeListBox");
                        __builder3.AddComponentParameter(43, "OptionText", (Func<OperatingMode, string>)((OperatingMode p) => p.GetDisplayName()));
                        // SelectedOption and its change callback bind to the template, not to app
                        // settings, so a pick only changes the in-memory template until Save.
                        __builder3.AddComponentParameter(44, "SelectedOption", RuntimeHelpers.TypeCheck(deviceSettingsTemplate.OperatingMode));
                        __builder3.AddComponentParameter(45, "SelectedOptionChanged", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (OperatingMode __value) => deviceSettingsTemplate.OperatingMode = __value, deviceSettingsTemplate.OperatingMode))));
                        __builder3.AddComponentParameter(46, "SelectedOptionExpression", RuntimeHelpers.TypeCheck<Expression<Func<OperatingMode>>>(() => deviceSettingsTemplate.OperatingMode));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(47, "\n            ");
                        __builder3.OpenComponent<FluentSelect<PmSizes>>(48);
                        __builder3.AddComponentParameter(49, "Width", "100%");
                        __builder3.AddComponentParameter(50, "Label", "Alarm PM Size");
                        __builder3.AddComponentParameter(51, "Items", RuntimeHelpers.TypeCheck<IEnumerable<PmSizes>>(pmSizes));
                        __builder3.AddComponentParameter(52, "Id", "pmSizesListBox");
                        __builder3.AddComponentParameter(53, "OptionText", (Func<PmSizes, string>)((PmSizes p) => p.GetDisplayName()));
                        __builder3.AddComponentParameter(54, "SelectedOption", RuntimeHelpers.TypeCheck(deviceSettingsTemplate.PmSize));
                        __builder3.AddComponentParameter(55, "SelectedOptionChanged", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (PmSizes __value) => deviceSettingsTemplate.PmSize = __value, deviceSettingsTemplate.PmSize))));
                        __builder3.AddComponentParameter(56, "SelectedOptionExpression", RuntimeHelpers.TypeCheck<Expression<Func<PmSizes>>>(() => deviceSettingsTemplate.PmSize));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(57, "\n            ");
                        __builder3.OpenComponent<FluentSelect<Units>>(58);
                        __builder3.AddComponentParameter(59, "Width", "100%");
                        __builder3.AddComponentParameter(60, "Label", "Units");
                        __builder3.AddComponentParameter(61, "Items", RuntimeHelpers.TypeCheck<IEnumerable<Units>>(units));
                        __builder3.AddComponentParameter(62, "Id", "unitsListBox");
                        __builder3.AddComponentParameter(63, "OptionText", (Func<Units, string>)((Units p) => p.GetDisplayName()));
                        __builder3.AddComponentParameter(64, "SelectedOption", RuntimeHelpers.TypeCheck(deviceSettingsTemplate.Units));
                        __builder3.AddComponentParameter(65, "SelectedOptionChanged", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (Units __value) => deviceSettingsTemplate.Units = __value, deviceSettingsTemplate.Units))));
                        __builder3.AddComponentParameter(66, "SelectedOptionExpression", RuntimeHelpers.TypeCheck<Expression<Func<Units>>>(() => deviceSettingsTemplate.Units));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(67, "\n            ");
                        // Period in whole minutes from 1 to 720, that is up to 12 hours; limits
                        // are passed as strings to FluentNumberField.
                        __builder3.OpenComponent<FluentNumberField<uint>>(68);
                        __builder3.AddComponentParameter(69, "Style", "width: 100%;");
                        __builder3.AddComponentParameter(70, "Label", "TWA Period (Minutes)");
                        __builder3.AddComponentParameter(71, "Max", "720");
                        __builder3.AddComponentParameter(72, "Min", "1");
                        __builder3.AddComponentParameter(73, "Step", "1");
                        __builder3.AddComponentParameter(74, "Value", deviceSettingsTemplate.TwaPeriod);
                        __builder3.AddComponentParameter(75, "ValueChanged", EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (uint __value) => deviceSettingsTemplate.TwaPeriod = __value, deviceSettingsTemplate.TwaPeriod)));
                        __builder3.AddComponentParameter(76, "ValueExpression", (Expression<Func<uint>>)(() => deviceSettingsTemplate.TwaPeriod));
                        __builder3.CloseComponent();
                        // Both branches bind the same TwaThreshold, so changing Units swaps only
                        // the label, format and limits and does not convert the stored number: for
                        // example 500 entered as µg/m³ stays 500 when the unit is switched to
                        // mg/m³, where the field's maximum is 10.
                        if (deviceSettingsTemplate.Units == Units.µg_m3)
                        {
                            // µg/m³ entry: one decimal place, range 0 to 10000.
                            __builder3.OpenComponent<FluentNumberField<float>>(77);
                            __builder3.AddComponentParameter(78, "Style", "width: 100%;");
                            __builder3.AddComponentParameter(79, "Label", twaLabelUg);
                            __builder3.AddComponentParameter(80, "Format", "n1");
                            __builder3.AddComponentParameter(81, "Max", "10000");
                            __builder3.AddComponentParameter(82, "Min", "0");
                            __builder3.AddComponentParameter(83, "Step", "1");
                            __builder3.AddComponentParameter(84, "Value", deviceSettingsTemplate.TwaThreshold);
                            __builder3.AddComponentParameter(85, "ValueChanged", EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (float __value) => deviceSettingsTemplate.TwaThreshold = __value, deviceSettingsTemplate.TwaThreshold)));
                            __builder3.AddComponentParameter(86, "ValueExpression", (Expression<Func<float>>)(() => deviceSettingsTemplate.TwaThreshold));
                            __builder3.CloseComponent();
                        }
                        else
                        {
                            // mg/m³ entry: four decimal places, range 0 to 10, one thousandth of
                            // the µg maximum.
                            __builder3.OpenComponent<FluentNumberField<float>>(87);
                            __builder3.AddComponentParameter(88, "Style", "width: 100%;");
                            __builder3.AddComponentParameter(89, "Label", twaLabelMg);
                            __builder3.AddComponentParameter(90, "Format", "n4");
                            __builder3.AddComponentParameter(91, "DecimalPlaces", "4");
                            __builder3.AddComponentParameter(92, "Max", "10");
                            __builder3.AddComponentParameter(93, "Min", "0");
                            __builder3.AddComponentParameter(94, "Step", "1");
                            __builder3.AddComponentParameter(95, "Value", deviceSettingsTemplate.TwaThreshold);
                            __builder3.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (float __value) => deviceSettingsTemplate.TwaThreshold = __value, deviceSettingsTemplate.TwaThreshold)));
                            __builder3.AddComponentParameter(97, "ValueExpression", (Expression<Func<float>>)(() => deviceSettingsTemplate.TwaThreshold));
                            __builder3.CloseComponent();
                        }
                        // STEL period in whole minutes from 1 to 60.
                        __builder3.OpenComponent<FluentNumberField<uint>>(98);
                        __builder3.AddComponentParameter(99, "Style", "width: 100%;");
                        __builder3.AddComponentParameter(100, "Label", "STEL Period (Minutes)");
                        __builder3.AddComponentParameter(101, "Max", "60");
                        __builder3.AddComponentParameter(102, "Min", "1");
                        __builder3.AddComponentParameter(103, "Step", "1");
                        __builder3.AddComponentParameter(104, "Value", deviceSettingsTemplate.StelPeriod);
                        __builder3.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (uint __value) => deviceSettingsTemplate.StelPeriod = __value, deviceSettingsTemplate.StelPeriod)));
                        __builder3.AddComponentParameter(106, "ValueExpression", (Expression<Func<uint>>)(() => deviceSettingsTemplate.StelPeriod));
                        __builder3.CloseComponent();
                        // Same unit switch as the TWA threshold, over the shared StelThreshold: up
                        // to 50000 in µg/m³ or 50 in mg/m³, again with no conversion on switching.
                        if (deviceSettingsTemplate.Units == Units.µg_m3)
                        {
                            __builder3.OpenComponent<FluentNumberField<float>>(107);
                            __builder3.AddComponentParameter(108, "Style", "width: 100%;");
                            __builder3.AddComponentParameter(109, "Label", stelLabelUg);
                            __builder3.AddComponentParameter(110, "Format", "n1");
                            __builder3.AddComponentParameter(111, "Max", "50000");
                            __builder3.AddComponentParameter(112, "Min", "0");
                            __builder3.AddComponentParameter(113, "Step", "1");
                            __builder3.AddComponentParameter(114, "Value", deviceSettingsTemplate.StelThreshold);
                            __builder3.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (float __value) => deviceSettingsTemplate.StelThreshold = __value, deviceSettingsTemplate.StelThreshold)));
                            __builder3.AddComponentParameter(116, "ValueExpression", (Expression<Func<float>>)(() => deviceSettingsTemplate.StelThreshold));
                            __builder3.CloseComponent();
                        }
                        else
                        {
                            __builder3.OpenComponent<FluentNumberField<float>>(117);
                            __builder3.AddComponentParameter(118, "Style", "width: 100%;");
                            __builder3.AddComponentParameter(119, "Label", stelLabelMg);
                            __builder3.AddComponentParameter(120, "Format", "n4");
                            __builder3.AddComponentParameter(121, "DecimalPlaces", "4");
                            __builder3.AddComponentParameter(122, "Max", "50");
                            __builder3.AddComponentParameter(123, "Min", "0");
                            __builder3.AddComponentParameter(124, "Step", "1");
                            __builder3.AddComponentParameter(125, "Value", deviceSettingsTemplate.StelThreshold);
                            __builder3.AddComponentParameter(126, "ValueChanged", EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (float __value) => deviceSettingsTemplate.StelThreshold = __value, deviceSettingsTemplate.StelThreshold)));
                            __builder3.AddComponentParameter(127, "ValueExpression", (Expression<Func<float>>)(() => deviceSettingsTemplate.StelThreshold));
                            __builder3.CloseComponent();
                        }
                        // Log interval in seconds, limited to 10 through 60.
                        __builder3.OpenComponent<FluentNumberField<ushort>>(128);
                        __builder3.AddComponentParameter(129, "Style", "width: 100%;");
                        __builder3.AddComponentParameter(130, "Label", "Log Rate (Seconds)");
                        __builder3.AddComponentParameter(131, "Max", "60");
                        __builder3.AddComponentParameter(132, "Min", "10");
                        __builder3.AddComponentParameter(133, "Step", "1");
                        __builder3.AddComponentParameter(134, "Value", deviceSettingsTemplate.LogRate);
                        __builder3.AddComponentParameter(135, "ValueChanged", EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (ushort __value) => deviceSettingsTemplate.LogRate = __value, deviceSettingsTemplate.LogRate)));
                        __builder3.AddComponentParameter(136, "ValueExpression", (Expression<Func<ushort>>)(() => deviceSettingsTemplate.LogRate));
                        __builder3.CloseComponent();
                        // Shown only when the template's Model is XdOnePlus. Nothing in this dialog
                        // sets Model, so this field's visibility follows the stored template.
                        if (deviceSettingsTemplate.Model == XdOneModels.XdOnePlus)
                        {
                            // Shift time in seconds from 1 to 3600, up to one hour.
                            __builder3.OpenComponent<FluentNumberField<ushort>>(137);
                            __builder3.AddComponentParameter(138, "Style", "width: 100%;");
                            __builder3.AddComponentParameter(139, "Label", "Minimum Shift Time (Seconds)");
                            __builder3.AddComponentParameter(140, "Max", "3600");
                            __builder3.AddComponentParameter(141, "Min", "1");
                            __builder3.AddComponentParameter(142, "Step", "1");
                            __builder3.AddComponentParameter(143, "Value", deviceSettingsTemplate.MinimumShiftTime);
                            __builder3.AddComponentParameter(144, "ValueChanged", EventCallback.Factory.Create(this, RuntimeHelpers.CreateInferredEventCallback(this, (ushort __value) => deviceSettingsTemplate.MinimumShiftTime = __value, deviceSettingsTemplate.MinimumShiftTime)));
                            __builder3.AddComponentParameter(145, "ValueExpression", (Expression<Func<ushort>>)(() => deviceSettingsTemplate.MinimumShiftTime));
                            __builder3.CloseComponent();
                        }
                        // The template stores only a density number, so this select is not two-way
                        // bound: the selected entry is looked up on each render and a pick goes
                        // through OnParticleDensityChanged, which copies the number back.
                        __builder3.OpenComponent<FluentSelect<ParticleDensity>>(146);
                        __builder3.AddComponentParameter(147, "Width", "100%");
                        __builder3.AddComponentParameter(148, "Label", "Material Profile");
                        __builder3.AddComponentParameter(149, "Items", RuntimeHelpers.TypeCheck<IEnumerable<ParticleDensity>>(particleDensities));
                        __builder3.AddComponentParameter(150, "Id", "particleDensitiesListBox");
                        __builder3.AddComponentParameter(151, "OptionText", (Func<ParticleDensity, string>)((ParticleDensity p) => p.Name));
                        // Null when no density in the list matches the template's value, which
                        // leaves the select with no selection.
                        __builder3.AddComponentParameter(152, "SelectedOption", RuntimeHelpers.TypeCheck(GetSelectedParticleDensity()));
                        __builder3.AddComponentParameter(153, "SelectedOptionChanged", RuntimeHelpers.TypeCheck(EventCallback.Factory.Create<ParticleDensity>(this, OnParticleDensityChanged)));
                        __builder3.CloseComponent();
                    }
                    // Full-width accent button that runs SaveSettingsAsync; it is rendered whether
                    // or not the template block is shown.
                    __builder3.OpenComponent<FluentButton>(154);
                    __builder3.AddComponentParameter(155, "Width", "100%");
                    __builder3.AddComponentParameter(156, "Appearance", RuntimeHelpers.TypeCheck((Appearance?)Appearance.Accent));
                    // EventCallback.Factory accepts a parameterless Task method for a
                    // MouseEventArgs callback, so the click arguments are dropped; the component
                    // re-renders when the save task completes.
                    __builder3.AddComponentParameter(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettingsAsync));
                    __builder3.AddAttribute(158, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                    {
                        __builder4.AddMarkupContent(159, "\n            Save\n        ");
                    });
                    __builder3.CloseComponent();
                });
                __builder2.CloseComponent();
            });
            __builder.CloseComponent();
        }
        /// <summary>
        /// Blazor can render once while the first await here is pending, so the markup must cope
        /// with the field initial values; a further render follows when this method completes. The
        /// density list is loaded before the template, and the template replaces the placeholder
        /// instance last.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            particleDensities = await particleDensityService.GetAsync();

            // Synchronous, and it handles its own errors, so a failure there leaves the mode list
            // empty but does not stop the template from loading.
            DisplayOperatingModes();

            // Only these two units are offered, matching the two label pairs and the equality test
            // in the markup.
            units = new List<Units>
            {
                Units.µg_m3,
                Units.mg_m3
            };
            // Enum.GetValues returns members ordered by their underlying values, which sets the
            // order of the Alarm PM Size options.
            pmSizes = Enum.GetValues(typeof(PmSizes)).Cast<PmSizes>().ToList();
            // Only the first template in the order returned by the service is edited and saved;
            // any others are left untouched.
            deviceSettingsTemplate = (await deviceSettingsTemplateService.GetAsync()).FirstOrDefault();
        }

        /// <summary>
        /// Builds the selectable operating modes; any exception is logged and shown as an error
        /// toast instead of propagating to OnInitializedAsync.
        /// </summary>
        private void DisplayOperatingModes()
        {
            try
            {
                // The list is built from every OperatingMode member, then Live is removed so it
                // cannot be chosen as a default.
                operatingModes = Enum.GetValues(typeof(OperatingMode)).Cast<OperatingMode>().ToList();
                
                // Remove Live mode
                operatingModes.Remove(OperatingMode.Live);
            }
            catch (Exception ex)
            {
                // The exception and the tag given here go to the log, and the toast shows only
                // ex.Message.
                logger.LogError(ex, "Index.DisplayOperatingModes");
                toastService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Finds the density whose Value equals the template's ParticleDensity; with duplicate
        /// values the first match wins, and the result is null when nothing matches.
        /// </summary>
        private ParticleDensity? GetSelectedParticleDensity()
        {
            return particleDensities.FirstOrDefault(p => p.Value == deviceSettingsTemplate.ParticleDensity);
        }

        /// <summary>
        /// Copies only the chosen density's Value into the template, so later renders find the
        /// selection again through GetSelectedParticleDensity.
        /// </summary>
        private void OnParticleDensityChanged(ParticleDensity selectedDensity)
        {
            // A null selection is ignored, leaving the template's previous density in place.
            if (selectedDensity != null)
            {
                deviceSettingsTemplate.ParticleDensity = selectedDensity.Value;
            }
        }

        /// <summary>
        /// Saves in a fixed order: the template first, then the app settings. If the template
        /// update throws, control jumps to the catch, so the app settings are not saved and the
        /// dialog stays open. The dialog closes only when SaveAsync reports success, so a failed
        /// save leaves the user's edits on screen for another try.
        /// </summary>
        private async Task SaveSettingsAsync()
        {
            try
            {
                // The template is written only while GlobalSettings is on; otherwise edits made to
                // it in this dialog are not persisted.
                if (appSettingsService.AppSettings.GlobalSettings)
                {
                    await deviceSettingsTemplateService.UpdateAsync(deviceSettingsTemplate);
                }

                // SaveAsync signals failure with a false result, handled in the else branch; an
                // exception from it is handled by the catch instead.
                if (await appSettingsService.SaveAsync())
                {
                    toastService.ShowSuccess("Settings have been updated.");
                    // Logs the settings through their ToString output as the structured
                    // AppSettings value.
                    logger.LogInformation("App settings updated: {AppSettings}", appSettingsService.AppSettings.ToString());

                    // Add a user notification
                    await appNotificationService.AddAsync(new BreatheLite.Core.Models.AppNotification(
                        "system",
                        NotificationType.Info,
                        "Settings Updated",
                        "The app settings have been updated successfully."));

                    // Published before closing so subscribers to RefreshSettings can reload the
                    // saved values.
                    messageHub.Publish(new Message(MessageType.RefreshSettings));
                    // Closes with true as the dialog result, which the opener can read to know the
                    // save succeeded.
                    await Dialog.CloseAsync(true);
                }
                else
                {
                    // The dialog stays open after this, so the user can change values and press
                    // Save again.
                    toastService.ShowError("An error occurred while saving the settings, please try again.");

                    // Add a user notification for error
                    await appNotificationService.AddAsync(new BreatheLite.Core.Models.AppNotification(
                        "system",
                        NotificationType.Error,
                        "Settings Update Failed",
                        "The app settings could not be updated."));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the template update, the save, the notification or the close end
                // up here: they are logged and shown as a toast, but no error notification is
                // added, and if the success toast was already shown it is not withdrawn.
                logger.LogError(ex, "Error saving app settings");
                toastService.ShowError("An error occurred while saving the app settings, please try again.");
            }
        }
    }
}
