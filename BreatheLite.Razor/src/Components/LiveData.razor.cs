/*
 * Shows a live particulate-monitoring page: a device picker with a Start/Stop button, three
 * reading cards (live, STEL, TWA) and a Plotly chart, all built by hand in BuildRenderTree.
 * Startup subscribes to the message hub, loads the device list, builds a dark chart layout and
 * creates a one-second timer. Start asks the live service to enter live mode, then has the chart
 * service build five series and starts the timer. Each tick reaches DisplayLiveData on the
 * renderer's context, which refreshes the headers, readings and chart. A device-list change
 * message reloads the devices, and disposal unsubscribes, stops the timer and stops any logging
 * still running.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Interfaces;
using BreatheLite.Razor.Templates;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using Plotly.Blazor;
using Plotly.Blazor.LayoutLib.LegendLib;
using Plotly.Blazor.LayoutLib.YAxisLib;
using System.Collections.Generic;
using System.Linq.Expressions;
using XdOnePlusComms.Enums;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using Timer = System.Timers.Timer;

namespace BreatheLite.Razor.Components
{
    /// <summary>
    /// Blazor component written in C# without Razor markup; IAsyncDisposable lets teardown await
    /// the live service's stop call.
    /// </summary>
    public class LiveData : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// All injected services are set by the framework before OnInitializedAsync runs, so
        /// `default!` only silences nullable warnings until then.
        /// </summary>
        [Inject] private ILogger<LiveData> logger { get; set; } = default!;
        [Inject] private IMessageHub messageHub { get; set; } = default!;
        [Inject] private IToastService toastService { get; set; } = default!;
        [Inject] private ILiveService liveService { get; set; } = default!;
        [Inject] private IDeviceEventService deviceEventService { get; set; } = default!;
        [Inject] private IAlarmService alarmService { get; set; } = default!;
        [Inject] private IChartService chartService { get; set; } = default!;
        [Inject] private IDeviceService deviceService { get; set; } = default!;
        /// <summary>
        /// Bound two-way to the select list and passed to the live service on Start; null means
        /// Start does nothing.
        /// </summary>
        private XdOneDevice? selectedDevice;
        private List<XdOneDevice> devices = new();
        /// <summary>
        /// This instance is replaced in OnInitializedAsync by a 1000 ms timer, and only that
        /// replacement has the Elapsed handler attached.
        /// </summary>
        private System.Timers.Timer _loggingTimer = new();
        private DateTime timestamp;
        /// <summary>
        /// Reading texts are passed to ReadingTemplate by value at render time, so a change only
        /// shows after StateHasChanged.
        /// </summary>
        private string liveReading = "0.0";
        private string stelReading = "0.0";
        private string twaReading = "0.0";
        private string liveHeader = "Live";
        private string stelHeader = "STEL";
        private string twaHeader = "TWA";
        private Plotly.Blazor.Config chartConfig = new()
        {
            Responsive = true,
            DisplayModeBar = Plotly.Blazor.ConfigLib.DisplayModeBarEnum.True,
            DisplayLogo = false
        };
        /// <summary>
        /// Replaced in OnInitializedAsync; DisplayReadings later writes to YAxis[0].Title, so that
        /// list must keep at least one axis with a Title.
        /// </summary>
        private Plotly.Blazor.Layout chartLayout = new();
        /// <summary>
        /// Filled by the reference capture in BuildChartPanel during the first render;
        /// StartLoggingAsync and DisplayLiveData call it directly.
        /// </summary>
        private PlotlyChart liveChart = default!;
        private IList<ITrace> liveChartData = new List<ITrace>();
        /// <summary>
        /// Kept so DisposeAsync can remove the exact handler registered in OnInitializedAsync.
        /// </summary>
        private Guid messageHubsSubscriptionId;

        /// <summary>
        /// Lays out a horizontal stack holding the readings panel, a spacer and the chart panel.
        /// Sequence numbers stay fixed per call site so Blazor's diff can match frames between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(0);
            builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                BuildReadingsPanel(content);
                content.OpenComponent<FluentSpacer>(61);
                content.CloseComponent();
                BuildChartPanel(content);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Vertical stack at 20% width: a card with the device picker, then three reading cards.
        /// Each BuildReading call takes five numbers starting at its base, so 43 uses 43–47, 49
        /// uses 49–53 and 55 uses 55–59, leaving no overlap.
        /// </summary>
        private void BuildReadingsPanel(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(3);
            builder.AddComponentParameter(4, "Orientation", Orientation.Vertical);
            builder.AddComponentParameter(5, "Style", "width: 20%;");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<FluentCard>(7);
                panel.AddComponentParameter(8, "Style", "height: 100%;");
                panel.AddComponentParameter(9, "AreaRestricted", false);
                panel.AddAttribute(10, "ChildContent", (RenderFragment)BuildDeviceSelection);
                panel.CloseComponent();
                BuildReading(panel, 43, liveHeader, liveReading, new Icons.Regular.Size24.Gauge(), "#0d6efd");
                BuildReading(panel, 49, stelHeader, stelReading, new Icons.Regular.Size24.Warning(), "#ffc107");
                BuildReading(panel, 55, twaHeader, twaReading, new Icons.Regular.Size24.Warning(), "#dc3545");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the label, the device select and one of two buttons.
        /// </summary>
        private void BuildDeviceSelection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentLabel>(11);
            builder.AddComponentParameter(12, "Typo", Typography.Subject);
            builder.AddComponentParameter(13, "Style", "margin-bottom: 10px;");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(label => label.AddContent(15, "Device")));
            builder.CloseComponent();

            // SelectedOption, SelectedOptionChanged and SelectedOptionExpression together act as a
            // two-way binding to selectedDevice. OptionText shows each device's Name, which
            // GetDevicesAsync fills in when it is empty.
            builder.OpenComponent<FluentSelect<XdOneDevice>>(17);
            builder.AddComponentParameter(18, "Style", "width: 100%; margin-bottom: 10px;");
            builder.AddComponentParameter(19, "Width", "50px");
            builder.AddComponentParameter(20, "Height", "250px");
            builder.AddComponentParameter(21, "Items", (IEnumerable<XdOneDevice>)devices);
            builder.AddComponentParameter(22, "Id", "devicesListBox");
            builder.AddComponentParameter(23, "Placeholder", "Select a device...");
            builder.AddComponentParameter(24, "OptionText", new Func<XdOneDevice, string>(device => device.Name));
            builder.AddComponentParameter(25, "SelectedOption", selectedDevice);
            builder.AddComponentParameter(26, "SelectedOptionChanged", EventCallback.Factory.Create<XdOneDevice>(this, value => selectedDevice = value));
            builder.AddComponentParameter(27, "SelectedOptionExpression", (Expression<Func<XdOneDevice>>)(() => selectedDevice!));
            builder.CloseComponent();

            // The button is chosen from liveService.IsLogging at render time, so it switches
            // between Stop and Start only when the component re-renders.
            if (liveService.IsLogging)
            {
                builder.OpenComponent<FluentButton>(28);
                builder.AddComponentParameter(29, "Style", "width: 100%;");
                builder.AddComponentParameter(30, "Appearance", Appearance.Accent);
                builder.AddComponentParameter(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopLoggingAsync));
                builder.AddComponentParameter(32, "IconEnd", new Icons.Regular.Size16.RecordStop());
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(button => button.AddContent(34, "Stop")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<FluentButton>(35);
                builder.AddComponentParameter(36, "Style", "width: 100%;");
                builder.AddComponentParameter(37, "Appearance", Appearance.Accent);
                builder.AddComponentParameter(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartLoggingAsync));
                builder.AddComponentParameter(39, "IconEnd", new Icons.Regular.Size16.PlayCircle());
                builder.AddAttribute(40, "ChildContent", (RenderFragment)(button => button.AddContent(41, "Start")));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Static helper that opens one ReadingTemplate at `sequence` and uses the next four
        /// numbers for its parameters; callers must leave that gap free.
        /// </summary>
        private static void BuildReading(RenderTreeBuilder builder, int sequence, string header, string reading, Icon icon, string colour)
        {
            builder.OpenComponent<ReadingTemplate>(sequence);
            builder.AddComponentParameter(sequence + 1, "Header", header);
            builder.AddComponentParameter(sequence + 2, "Reading", reading);
            builder.AddComponentParameter(sequence + 3, "Icon", icon);
            builder.AddComponentParameter(sequence + 4, "Colour", colour);
            builder.CloseComponent();
        }

        /// <summary>
        /// Vertical stack at 80% width wrapping a card that holds the Plotly chart. Config, Layout
        /// and Data use two-way binding, so changes the chart reports are copied back into the
        /// fields.
        /// </summary>
        private void BuildChartPanel(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(63);
            builder.AddComponentParameter(64, "Orientation", Orientation.Vertical);
            builder.AddComponentParameter(65, "Style", "width: 80%;");
            builder.AddAttribute(66, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<FluentCard>(67);
                panel.AddComponentParameter(68, "Style", "width: 100%;");
                panel.AddAttribute(69, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<PlotlyChart>(70);
                    card.AddComponentParameter(71, "style", "height: 100%; width: 100%; min-width: 350px;");
                    card.AddComponentParameter(72, "Config", chartConfig);
                    card.AddComponentParameter(73, "ConfigChanged", EventCallback.Factory.Create<Plotly.Blazor.Config>(this, value => chartConfig = value));
                    card.AddComponentParameter(74, "Layout", chartLayout);
                    card.AddComponentParameter(75, "LayoutChanged", EventCallback.Factory.Create<Plotly.Blazor.Layout>(this, value => chartLayout = value));
                    card.AddComponentParameter(76, "Data", liveChartData);
                    card.AddComponentParameter(77, "DataChanged", EventCallback.Factory.Create<IList<ITrace>>(this, value => liveChartData = value));
                    // Gives the code-behind a handle for Clear, AddTrace and React; it is only set
                    // once the chart has been rendered.
                    card.AddComponentReferenceCapture(78, reference => liveChart = (PlotlyChart)reference);
                    card.CloseComponent();
                }));
                panel.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Subscribes before loading devices so a device-list message arriving during the load is
        /// still handled. An empty or failed load leaves selectedDevice null.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            int plotHeight = 500;
            messageHubsSubscriptionId = messageHub.Subscribe<BreatheLite.Core.Models.Message>(async (message) => await HandleMessageAsync(message));
            await GetDevicesAsync();
            if (devices != null && devices.Count > 0)
            {
                selectedDevice = devices[0];
            }
            string bgColor = "#333333";
            string fontColor = "#ffffff";
            // Dark background and light text. The y-axis title starts with a default unit name and
            // is overwritten on each tick by DisplayReadings.
            chartLayout = new Plotly.Blazor.Layout
            {
                Height = plotHeight,
                PaperBgColor = bgColor,
                PlotBgColor = bgColor,
                Font = new Plotly.Blazor.LayoutLib.Font
                {
                    Color = fontColor
                },
                YAxis = new List<Plotly.Blazor.LayoutLib.YAxis>()
                {
                    new Plotly.Blazor.LayoutLib.YAxis
                    {
                        LineColor = fontColor,
                        Title = new Plotly.Blazor.LayoutLib.YAxisLib.Title
                        {
                            Text = Jalmebex.Particulates.Enums.Units.mg_m3.GetDisplayName()
                        }
                    }
                },
                XAxis = new List<Plotly.Blazor.LayoutLib.XAxis>()
                {
                    new Plotly.Blazor.LayoutLib.XAxis
                    {
                        LineColor = fontColor
                    }
                },
                Legend = new List<Plotly.Blazor.LayoutLib.Legend>(1)
                {
                    new Plotly.Blazor.LayoutLib.Legend
                    {
                        Orientation = OrientationEnum.H
                    }
                }
            };
            // System.Timers.Timer raises Elapsed on a thread-pool thread; it is only started by
            // StartLoggingAsync after live mode succeeds.
            _loggingTimer = new Timer(1000);
            _loggingTimer.Elapsed += LoggingTimerElapsed;
        }

        /// <summary>
        /// Loads every device and gives each unnamed one a name built from its model display name,
        /// a space and its serial. The list is replaced only on a non-null result; on an exception
        /// the previous list stays and the error is logged and shown as a toast.
        /// </summary>
        private async Task GetDevicesAsync()
        {
            try
            {
                List<XdOneDevice> allDevices = await deviceService.GetAllAsync(true);
                if (allDevices != null)
                {
                    foreach (XdOneDevice device in allDevices)
                    {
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
        /// Does nothing when no device is selected. On success it clears the chart and builds fresh
        /// series for the device. It adds them as five traces in a fixed order (live, STEL, TWA,
        /// STEL alarm, TWA alarm). The timer starts last, so no tick runs before the traces exist.
        /// </summary>
        private async Task StartLoggingAsync()
        {
            try
            {
                if (selectedDevice != null)
                {
                    bool success = await liveService.StartAsync(selectedDevice, 5);
                    if (success)
                    {
                        await liveChart.Clear();
                        chartService.CreateLiveChart(selectedDevice);
                        // Resets the bound data list so the cleared chart is not refilled with the
                        // previous session's traces on the next render.
                        liveChartData = new List<ITrace>();
                        await liveChart.AddTrace(chartService.LiveSeries);
                        await liveChart.AddTrace(chartService.LiveStelSeries);
                        await liveChart.AddTrace(chartService.LiveTwaSeries);
                        await liveChart.AddTrace(chartService.LiveStelAlarmSeries);
                        await liveChart.AddTrace(chartService.LiveTwaAlarmSeries);
                        _loggingTimer.Start();
                    }
                    else
                    {
                        toastService.ShowError("Could not get the device to enter live data mode.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LiveData.StartLoggingAsync");
                toastService.ShowError("An error has occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the timer before stopping the live service so no tick reads the device while it
        /// leaves live mode. The re-render lets the button follow the new value of IsLogging.
        /// </summary>
        private async Task StopLoggingAsync()
        {
            try
            {
                _loggingTimer.Stop();
                await liveService.StopAsync();
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LiveData.StopLoggingAsync");
                toastService.ShowError("An error has occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs once per timer tick on the renderer's context. It updates headers and readings from
        /// the live device, redraws the chart and then re-renders. Any failure stops the timer, so
        /// a single error ends the refresh loop until Start is pressed again.
        /// </summary>
        private async Task DisplayLiveData()
        {
            try
            {
                // Discards cached culture data so the number formatting below follows the current
                // system culture settings.
                System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
                // The live device's PmSize picks both the header text and which set of readings is
                // shown below.
                DisplayHeader(liveService.Device!.PmSize);
                DisplayReadings(liveService.Device.Units);
                // Redraws the chart from its current traces and layout, which also picks up the
                // y-axis title set just before.
                await liveChart.React();
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LiveData.DisplayLiveData");
                toastService.ShowError("An error has occurred: " + ex.Message);
                _loggingTimer.Stop();
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Timer callbacks run off the render thread, so the refresh is marshalled with
        /// InvokeAsync. DisplayLiveData catches its own exceptions and reports them as toasts.
        /// </summary>
        private async void LoggingTimerElapsed(object? source, System.Timers.ElapsedEventArgs e)
        {
            await InvokeAsync(RefreshLiveDataAsync);
        }

        /// <summary>
        /// Puts the size's display name in front of each card title, so the three headers change
        /// together whenever the device's size changes.
        /// </summary>
        private void DisplayHeader(PmSizes pmSize)
        {
            liveHeader = $"{pmSize.GetDisplayName()} Live";
            stelHeader = $"{pmSize.GetDisplayName()} STEL";
            twaHeader = $"{pmSize.GetDisplayName()} TWA";
        }

        /// <summary>
        /// Uses the four-decimal field set that matches the device's size and appends the unit
        /// name; for example a Pm25Live of 1.5 gives "1.5000" followed by a space and the unit
        /// name. Any size without a case shows "Error" on all three cards. An exception is logged
        /// and shown here and does not reach DisplayLiveData, so it does not stop the timer.
        /// </summary>
        private void DisplayReadings(Jalmebex.Particulates.Enums.Units units)
        {
            try
            {
                // The y-axis title follows the live device's units on every tick, replacing
                // the default set in OnInitializedAsync.
                chartLayout.YAxis[0].Title.Text = units.GetDisplayName();
                switch (liveService.Device!.PmSize)
                {
                    case PmSizes.PM1:
                        liveReading = $"{liveService.LatestReading.Pm1Live:0.0000} {units.GetDisplayName()}";
                        stelReading = $"{liveService.LatestReading.Pm1Stel:0.0000} {units.GetDisplayName()}";
                        twaReading = $"{liveService.LatestReading.Pm1Twa:0.0000} {units.GetDisplayName()}";
                        break;
                    case PmSizes.PM25:
                        liveReading = $"{liveService.LatestReading.Pm25Live:0.0000} {units.GetDisplayName()}";
                        stelReading = $"{liveService.LatestReading.Pm25Stel:0.0000} {units.GetDisplayName()}";
                        twaReading = $"{liveService.LatestReading.Pm25Twa:0.0000} {units.GetDisplayName()}";
                        break;
                    case PmSizes.PM425:
                        liveReading = $"{liveService.LatestReading.Pm425Live:0.0000} {units.GetDisplayName()}";
                        stelReading = $"{liveService.LatestReading.Pm425Stel:0.0000} {units.GetDisplayName()}";
                        twaReading = $"{liveService.LatestReading.Pm425Twa:0.0000} {units.GetDisplayName()}";
                        break;
                    case PmSizes.PM10:
                        liveReading = $"{liveService.LatestReading.Pm10Live:0.0000} {units.GetDisplayName()}";
                        stelReading = $"{liveService.LatestReading.Pm10Stel:0.0000} {units.GetDisplayName()}";
                        twaReading = $"{liveService.LatestReading.Pm10Twa:0.0000} {units.GetDisplayName()}";
                        break;
                    // For TSP, the three readings keep whatever text they last had.
                    case PmSizes.TSP:
                        break;
                    default:
                        liveReading = "Error";
                        stelReading = "Error";
                        twaReading = "Error";
                        break;
                }
                timestamp = DateTime.Now;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LiveData.DisplayReadings");
                toastService.ShowError("An error has occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Called through the message hub subscription; the closing InvokeAsync makes the re-render
        /// run on the renderer's context whatever thread delivered the message.
        /// </summary>
        private async Task HandleMessageAsync(BreatheLite.Core.Models.Message message)
        {
            // Only device-list changes are handled here; all other message types are ignored.
            // After a change, the selected device stays selected (live mode reads its settings into
            // it) while it is still listed; otherwise the selection resets to the first device.
            if (message.MessageType == Core.Enums.MessageType.ConnectedDevicesChanged)
            {
                await GetDevicesAsync();
                if (devices != null && devices.Count > 0)
                {
                    // Devices are matched by Serial, not by reference, because GetDevicesAsync has
                    // just built new device objects.
                    int index = devices.FindIndex(device => device.Serial == selectedDevice?.Serial);
                    if (index >= 0)
                    {
                        devices[index] = selectedDevice!;
                    }
                    else
                    {
                        selectedDevice = devices[0];
                    }
                }
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Unsubscribes first so no message handler runs during teardown. It then stops the timer
        /// and detaches the handler, and stops live mode on the device only if the service still
        /// reports logging.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            messageHub.Unsubscribe(messageHubsSubscriptionId);
            _loggingTimer.Stop();
            _loggingTimer.Elapsed -= LoggingTimerElapsed;
            if (liveService.IsLogging)
            {
                await StopLoggingAsync();
            }


            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Wrapper that gives InvokeAsync a Func&lt;Task&gt;, so the timer callback awaits the
        /// whole refresh.
        /// </summary>
        private async Task RefreshLiveDataAsync()
        {
            await DisplayLiveData();
        }
    }
}
