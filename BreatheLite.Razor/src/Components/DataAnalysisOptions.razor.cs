/*
 * Renders the filter controls for data analysis and holds the chosen devices, date range, PM size
 * and units in public properties that only this class sets. The layout depends on
 * AdvancedAnalysisMode in the app settings. Advanced mode offers a searchable multi-device picker
 * and free start and end dates. Simple mode offers one device and one day, chosen among the days
 * that device has records for. OnInitializedAsync subscribes to the message hub, loads devices and
 * fills the size and unit lists; HandleMessage reloads devices and days as data arrives, and
 * Dispose ends the subscription. Service errors are logged and shown as a toast rather than
 * thrown.
 */
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Microsoft.FluentUI.AspNetCore.Components;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using System.Globalization;
using System.Linq.Expressions;
using XdOnePlusComms.Enums;

namespace BreatheLite.Razor.Components
{
    public class DataAnalysisOptions : ComponentBase, IDisposable
    {
        // Injected Services
        [Inject] private ILogger<DataAnalysisOptions> logger { get; set; } = null!;

        [Inject] private IMessageHub messageHub { get; set; } = null!;

        [Inject] private IToastService toastService { get; set; } = null!;

        [Inject] private IAppSettingsService appSettingsService { get; set; } = null!;

        [Inject] private ITelemetryRecordService telemetryRecordService { get; set; } = null!;

        [Inject] private IDeviceService deviceService { get; set; } = null!;

        // Private Data Members
        private XdOneDevice? selectedDevice;

        /// <summary>
        /// Devices from the device service, with blank names filled in. It is null until the first
        /// load succeeds, and it keeps its old value when a later load fails or returns null.
        /// </summary>
        private List<XdOneDevice>? devices;

        private List<PmSizes>? pmSizes;

        private List<Units>? units;

        /// <summary>
        /// Read once when the component is created, so every date picker uses the culture that was
        /// current at that time.
        /// </summary>
        private CultureInfo? cultureInfo = CultureInfo.CurrentCulture;

        /// <summary>
        /// Local calendar days that have telemetry for the selected device in simple mode. While
        /// this is null, every day is disabled in the date picker.
        /// </summary>
        private List<DateTime>? availableDates;

        // Other
        private Guid messageHubSubscription;

        // Public Properties
        /// <summary>
        /// Gets or sets the selected devices.
        /// </summary>
        public IEnumerable<XdOneDevice>? SelectedDevices { get; private set; }

        /// <summary>
        /// Gets or sets the selected size.
        /// </summary>
        public PmSizes SelectedPmSize { get; private set; }

        /// <summary>
        /// Gets or sets the selected unit.
        /// </summary>
        public Units SelectedUnits { get; private set; }

        /// <summary>
        /// Gets or sets the selected start date.
        /// </summary>
        public DateTime? StartDate { get; private set; }

        /// <summary>
        /// Gets or sets the selected end date.
        /// </summary>
        public DateTime? EndDate { get; private set; }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (appSettingsService.AppSettings.AdvancedAnalysisMode)
            {
                // Advanced mode allows up to 10 devices, searched by name through OnSearch, which
                // offers at most 100 matches.
                builder.OpenComponent<FluentAutocomplete<XdOneDevice>>(0);
                builder.AddComponentParameter(1, "Style", "margin-bottom: 20px;");
                builder.AddComponentParameter(2, "Width", "100%");
                builder.AddComponentParameter(3, "Height", "250px");
                builder.AddComponentParameter(4, "AutoComplete", "off");
                builder.AddComponentParameter(5, "Autofocus", true);
                builder.AddComponentParameter(6, "Label", "Devices");
                builder.AddComponentParameter(7, "MaximumOptionsSearch", 100);
                builder.AddComponentParameter(8, "Placeholder", "Select...");
                builder.AddComponentParameter(9, "OnOptionsSearch", EventCallback.Factory.Create<OptionsSearchEventArgs<XdOneDevice>>(this, OnSearch));
                builder.AddComponentParameter(10, "Multiple", true);
                builder.AddComponentParameter(11, "MaximumSelectedOptions", (int?)10);
                builder.AddComponentParameter(12, "OptionText", new Func<XdOneDevice, string>(i => GetDeviceDisplayText(i)));
                builder.AddComponentParameter(13, "SelectedOptions", SelectedDevices);
                // SelectedDevices is replaced with the list the autocomplete reports. Together
                // with the expression below, this forms a two-way binding.
                builder.AddComponentParameter(14, "SelectedOptionsChanged", EventCallback.Factory.Create<IEnumerable<XdOneDevice>>(this, value => SelectedDevices = value));
                builder.AddComponentParameter(15, "SelectedOptionsExpression", (Expression<Func<IEnumerable<XdOneDevice>?>>)(() => SelectedDevices));
                builder.CloseComponent();
                builder.AddMarkupContent(16, "\n    ");
                // The start date is stored exactly as picked, with no change to its time part.
                builder.OpenComponent<FluentDatePicker>(17);
                builder.AddComponentParameter(18, "Style", "width: 100%; margin-bottom: 20px;");
                builder.AddComponentParameter(19, "Label", "Start Date");
                builder.AddComponentParameter(20, "AriaLabel", "Start");
                builder.AddComponentParameter(21, "Culture", cultureInfo);
                builder.AddComponentParameter(22, "Value", StartDate);
                builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => StartDate = value));
                builder.AddComponentParameter(24, "ValueExpression", (Expression<Func<DateTime?>>)(() => StartDate));
                builder.CloseComponent();
                builder.AddMarkupContent(25, "\n    ");
                builder.OpenComponent<FluentDatePicker>(26);
                builder.AddComponentParameter(27, "Style", "width: 100%; margin-bottom: 20px;");
                builder.AddComponentParameter(28, "Label", "End Date");
                builder.AddComponentParameter(29, "AriaLabel", "To");
                builder.AddComponentParameter(30, "Culture", cultureInfo);
                builder.AddComponentParameter(31, "Value", EndDate);
                // The end date takes its whole day, as a day picked in simple mode does.
                builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => EndDate = value?.AddDays(1).AddSeconds(-1)));
                builder.AddComponentParameter(33, "ValueExpression", (Expression<Func<DateTime?>>)(() => EndDate));
                builder.CloseComponent();
            }
            else
            {
                // Simple mode offers one device from the full list, shown by its Name as is. A
                // change sets selectedDevice and also runs OnDeviceChanged, which reloads that
                // device's days.
                builder.OpenComponent<FluentSelect<XdOneDevice>>(34);
                builder.AddComponentParameter(35, "Style", "width: 100%; margin-bottom: 20px;");
                builder.AddComponentParameter(36, "Width", "50px");
                builder.AddComponentParameter(37, "Height", "250px");
                builder.AddComponentParameter(38, "Label", "Device");
                builder.AddComponentParameter(39, "Items", devices);
                builder.AddComponentParameter(40, "Id", "devicesListBox");
                builder.AddComponentParameter(41, "OptionText", new Func<XdOneDevice, string>(p => p.Name));
                builder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, e => OnDeviceChanged(e)));
                builder.AddComponentParameter(43, "SelectedOption", selectedDevice);
                builder.AddComponentParameter(44, "SelectedOptionChanged", EventCallback.Factory.Create<XdOneDevice>(this, value => selectedDevice = value));
                builder.AddComponentParameter(45, "SelectedOptionExpression", (Expression<Func<XdOneDevice?>>)(() => selectedDevice));
                builder.CloseComponent();
                builder.AddMarkupContent(46, "\n    ");
                // Only days present in availableDates can be picked. OnDateChanged turns the one
                // picked day into both StartDate and EndDate.
                builder.OpenComponent<FluentDatePicker>(47);
                builder.AddComponentParameter(48, "Style", "width: 100%; margin-bottom: 20px;");
                builder.AddComponentParameter(49, "Label", "Date");
                builder.AddComponentParameter(50, "AriaLabel", "Start");
                builder.AddComponentParameter(51, "Culture", cultureInfo);
                builder.AddComponentParameter(52, "DisabledDateFunc", new Func<DateTime, bool>(DisabledDate));
                builder.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, e => OnDateChanged(e)));
                builder.AddComponentParameter(54, "Value", StartDate);
                builder.CloseComponent();
            }

            // The PM size and units selects are shown in both modes. The size list holds every
            // PmSizes value in the order Enum.GetValues returns them; the units list holds the two
            // values set in OnInitializedAsync.
            builder.OpenComponent<FluentSelect<PmSizes>>(55);
            builder.AddComponentParameter(56, "Style", "width: 100%; margin-bottom: 20px;");
            builder.AddComponentParameter(57, "Width", "50px");
            builder.AddComponentParameter(58, "Label", "PM Size");
            builder.AddComponentParameter(59, "Items", pmSizes);
            builder.AddComponentParameter(60, "Id", "pmSizesListBox");
            builder.AddComponentParameter(61, "OptionText", new Func<PmSizes, string>(p => p.GetDisplayName()));
            builder.AddComponentParameter(62, "SelectedOption", SelectedPmSize);
            builder.AddComponentParameter(63, "SelectedOptionChanged", EventCallback.Factory.Create<PmSizes>(this, value => SelectedPmSize = value));
            builder.AddComponentParameter(64, "SelectedOptionExpression", (Expression<Func<PmSizes>>)(() => SelectedPmSize));
            builder.CloseComponent();
            builder.AddMarkupContent(65, "\n");
            builder.OpenComponent<FluentSelect<Units>>(66);
            builder.AddComponentParameter(67, "Style", "width: 100%; margin-bottom: 20px;");
            builder.AddComponentParameter(68, "Width", "50px");
            builder.AddComponentParameter(69, "Label", "Units");
            builder.AddComponentParameter(70, "Items", units);
            builder.AddComponentParameter(71, "Id", "unitsListBox");
            builder.AddComponentParameter(72, "OptionText", new Func<Units, string>(p => p.GetDisplayName()));
            builder.AddComponentParameter(73, "SelectedOption", SelectedUnits);
            builder.AddComponentParameter(74, "SelectedOptionChanged", EventCallback.Factory.Create<Units>(this, value => SelectedUnits = value));
            builder.AddComponentParameter(75, "SelectedOptionExpression", (Expression<Func<Units>>)(() => SelectedUnits));
            builder.CloseComponent();
        }

        /// <inheritdoc />
        protected override async Task OnInitializedAsync()
        {
            // Manage subscription
            messageHubSubscription = messageHub.Subscribe<Message>(async p => await HandleMessage(p));

            // Devices load before the first device is chosen, because that choice is taken from
            // the loaded list.
            await GetDevicesAsync();

            if (devices is not null && devices.Count > 0)
            {
                // The first device is preselected so the single-device select has a value. The
                // select reports it through ValueChanged when it first renders, which loads its dates.
                selectedDevice = devices[0];
            }

            units = [Units.mg_m3, Units.µg_m3];

            pmSizes = Enum.GetValues(typeof(PmSizes))
                .Cast<PmSizes>()
                .ToList();
        }

        /// <summary>
        /// A null Name shows as empty text in the autocomplete.
        /// </summary>
        private static string GetDeviceDisplayText(XdOneDevice device)
            => device.Name ?? "";

        /// <summary>
        /// Does a case-insensitive substring match on Name and orders the matches by Name. For
        /// example, typing "lab" matches both "Lab 2" and "Collab".
        /// </summary>
        private void OnSearch(OptionsSearchEventArgs<XdOneDevice> e)
        {
            e.Items = devices!
                .Where(i => i.Name.Contains(e.Text, StringComparison.OrdinalIgnoreCase))
                .OrderBy(i => i.Name);
        }

        private void OnDateChanged(DateTime? date)
        {
            StartDate = date;
            // Widens the picked day to the whole day. A day at 00:00:00 gives an EndDate of
            // 23:59:59 on the same day, one second before the next midnight. A cleared picker sets
            // both values to null.
            EndDate = date?.AddDays(1).AddSeconds(-1);
        }

        /// <summary>
        /// Reloads the whole device list on each call. Any error is logged, shown as a toast and
        /// not rethrown, so callers carry on with the list they already had.
        /// </summary>
        private async Task GetDevicesAsync()
        {
            try
            {
                var allDevices = await deviceService.GetAllAsync(true);
                if (allDevices is not null)
                {
                    foreach (var device in allDevices)
                    {
                        // A device with no name gets its model's display name and its serial,
                        // joined by a space. This gives both pickers and OnSearch text to show and
                        // match.
                        if (string.IsNullOrEmpty(device.Name))
                        {
                            device.Name = device.Model.GetDisplayName() + " " + device.Serial;
                        }
                    }

                    devices = allDevices;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "DataAnalysis.GetDevicesAsync");
                toastService.ShowError("An error has occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Works from selectedDevice, which the select's SelectedOptionChanged sets. It refreshes
        /// the devices and puts the one device into SelectedDevices, so that property is filled in
        /// simple mode too. It then loads that device's days and re-renders.
        /// </summary>
        private async Task OnDeviceChanged(string? device)
        {
            try
            {
                if (selectedDevice is not null)
                {
                    await GetDevicesAsync();
                    SelectedDevices = [selectedDevice];
                    await GetDeviceDatesAsync();

                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "DataAnalysis.OnDeviceChanged");
                toastService.ShowError("An error has occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when no device is selected, which leaves availableDates as it was.
        /// </summary>
        private async Task GetDeviceDatesAsync()
        {
            if (selectedDevice == null) return;

            // Telemetry records are fetched by the device's serial. Only their LocalDate is used
            // here.
            var deviceDates = await telemetryRecordService.GetAsync(selectedDevice.Serial);
            if (deviceDates is not null && deviceDates.Count > 0)
            {
                // Only the local calendar day of each record is kept, with duplicates removed, so
                // DisabledDate can compare against date.Date.
                availableDates = deviceDates.Select(p => p.LocalDate.Date).Distinct().ToList();
            }
            else
            {
                // A device with no records has no day to pick.
                availableDates = [];
            }
        }

        /// <summary>
        /// Returning true disables a day. A day is enabled only when its date part is in
        /// availableDates, so while availableDates is null every day is disabled.
        /// </summary>
        private bool DisabledDate(DateTime date)
        {
            return (availableDates ?? []).Contains(date.Date) ? false : true;
        }

        private async Task HandleMessage(Message message)
        {
            // New data updates the device list and the days that can be picked; saved app settings
            // re-render the options in the analysis mode they hold.
            try
            {
                // A settings change only needs a re-render, because BuildRenderTree reads
                // AdvancedAnalysisMode on each render. Other message types are ignored.
                if (message.MessageType == MessageType.RefreshSettings)
                {
                    await InvokeAsync(StateHasChanged);
                }
                else if (message.MessageType == MessageType.DataReceived)
                {
                    await GetDevicesAsync();
                    // A list that was empty at start gets its first device selected, as at start.
                    selectedDevice ??= devices?.FirstOrDefault();
                    // The selected device's days are read again, so days that have just gained
                    // records become pickable.
                    await GetDeviceDatesAsync();
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                // The hub's handler is async void: an error that left here would end the app.
                logger.LogError(ex, "DataAnalysis.HandleMessage");
                toastService.ShowError("An error has occurred: " + ex.Message);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Uses the token saved in OnInitializedAsync, so the hub stops calling HandleMessage
            // once the component is gone.
            messageHub.Unsubscribe(messageHubSubscription);

            GC.SuppressFinalize(this);
        }
    }
}
