/*
 * Shows historic readings from one or more devices as a single Plotly chart, with a dark theme by
 * default. BuildRenderTree renders the chart and captures a reference to it in chart, and every
 * later call goes through that reference, so the component must have rendered first.
 * DisplayChartAsync clears the chart, stores the current selection, adds the traces that
 * chartService builds for each device, then retitles the Y axis and redraws. A click on a point
 * publishes the stored selection with the clicked time on the message hub. DownloadChartAsPngAsync
 * saves the chart as a PNG, and RefreshComponentAsync recolours it for a light or dark theme.
 */
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Interfaces;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using Plotly.Blazor;
using Plotly.Blazor.ConfigLib;
using Plotly.Blazor.Interop;
using Plotly.Blazor.LayoutLib;
using Plotly.Blazor.LayoutLib.LegendLib;
using Plotly.Blazor.LayoutLib.XAxisLib;
using Plotly.Blazor.Traces;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace BreatheLite.Razor.Components
{
    /// <summary>
    /// Graph component for fetching historic data
    /// </summary>
    public class DataAnalysisChart : ComponentBase
    {
        #region Injection

        [Inject] private ILogger<DataAnalysisChart> logger { get; set; }
        [Inject] private IMessageHub messageHub { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private IToastService toastService { get; set; }
        [Inject] private IChartService chartService { get; set; }
        [Inject] private IVideoService videoService { get; set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree and null until the first render, so
        /// any method that calls into the chart needs the component to have rendered.
        /// </summary>
        private PlotlyChart chart;
        private Config config = new()
        {
            Responsive = true,
            DisplayModeBar = DisplayModeBarEnum.True, // Always on: is also required to be able to zoom on charts
            DisplayLogo = false
        };
        private Plotly.Blazor.Layout layout = new();
        private IList<ITrace> chartData = new List<ITrace>();
        /// <summary>
        /// These three fields are set together by DisplayChartAsync so that a later click publishes
        /// the same selection the chart shows; a click before any display call publishes these
        /// defaults.
        /// </summary>
        private List<XdOneDevice> selectedDevices = new();
        private Units selectedUnits = Units.Celsius; // Used for click event
        private PmSizes selectedPmSize = PmSizes.PM25; // Used for click event

        #endregion

        #region Markup

        /// <summary>
        /// The sequence numbers 0 to 10 are fixed so the renderer can diff frames, and each Changed
        /// callback writes the chart's value back into its field so that config, layout and data
        /// stay two-way bound.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PlotlyChart>(0);
            builder.AddComponentParameter(1, "style", "height: 100%; width: 100%; min-width: 350px;");
            builder.AddComponentParameter(2, "ClickAction", new Action<IEnumerable<EventDataPoint>>(GraphClickAction));
            // After each render of the chart, SubscribeEvents hooks the click event so that
            // GraphClickAction is actually called.
            builder.AddComponentParameter(3, "AfterRender", new Action(SubscribeEvents));
            builder.AddComponentParameter(4, "Config", config);
            builder.AddComponentParameter(5, "ConfigChanged", EventCallback.Factory.Create<Config>(this, value => config = value));
            builder.AddComponentParameter(6, "Layout", layout);
            builder.AddComponentParameter(7, "LayoutChanged", EventCallback.Factory.Create<Plotly.Blazor.Layout>(this, value => layout = value));
            builder.AddComponentParameter(8, "Data", chartData);
            builder.AddComponentParameter(9, "DataChanged", EventCallback.Factory.Create<IList<ITrace>>(this, value => chartData = value));
            builder.AddComponentReferenceCapture(10, value => chart = (PlotlyChart)value);
            builder.CloseComponent();
        }

        #endregion

        #region Component

        /// <summary>
        /// Builds the dark layout once; its colours match the default branch of
        /// RefreshComponentAsync, so the first render and a dark refresh look the same.
        /// </summary>
        protected override void OnInitialized()
        {
            // Theme
            int height = 584;
            string backgroundColor = "#333333"; // Dark
            string fontColor = "#ffffff"; // Light

            // Layout
            layout = new Plotly.Blazor.Layout()
            {
                Height = height,
                PaperBgColor = backgroundColor,
                PlotBgColor = backgroundColor,
                Font = new Plotly.Blazor.LayoutLib.Font { Color = fontColor },
                ModeBar = new ModeBar
                {
                    BgColor = "rgba(0,0,0,0)",
                    Color = fontColor,
                    ActiveColor = fontColor
                },
                YAxis = new List<YAxis>
                {
                    new()
                    {
                        LineColor = fontColor,
                        ShowGrid = false, // Hides the horizontal lines
                        Title = new Plotly.Blazor.LayoutLib.YAxisLib.Title
                        {
                            Text = Units.Celsius.GetDisplayName()
                        }
                    }
                },
                XAxis = new List<XAxis>
                {
                    new()
                    {
                        LineColor = fontColor,
                        ShowGrid = false // Hides the vertical lines
                    }
                }
            };

            // A single legend entry laid out horizontally, so the series names run in a row rather
            // than down a column.
            layout.Legend = new List<Legend>(1)
            {
                new()
                {
                    Orientation = OrientationEnum.H // Horizontal layout
                }
            };
        }

        public async void GraphClickAction(IEnumerable<EventDataPoint> eventData)
        {
            // Only the X value of the first clicked point is used: it is turned into text and
            // parsed back as a DateTime, then sent in one tuple with the stored devices, PM size
            // and units.
            messageHub.Publish((selectedDevices, DateTime.Parse(eventData.First().X.ToString()), selectedPmSize, selectedUnits));

            StateHasChanged();
        }

        public async void SubscribeEvents()
        {
            // Without this subscription the chart never raises ClickAction.
            await chart.SubscribeClickEvent();
        }

        #endregion

        #region Exposed Methods

        /// <summary>
        /// Places the data of the given devices in the graph.
        /// </summary>
        /// <param name="devices">Devices to be displayed</param>
        /// <param name="pmSize">PM size</param>
        /// <param name="units">units</param>
        /// <param name="startDate">From X</param>
        /// <param name="endDate">To X</param>
        /// <param name="chartOptions"></param>
        /// <param name="welReferencePoint"></param>
        public async Task DisplayChartAsync(List<XdOneDevice> devices, PmSizes pmSize, Units units, DateTime startDate, DateTime endDate,
            List<ChartOptions> chartOptions, float welReferencePoint)
        {
            try
            {
                // With no devices the user is told and the method returns early, so the chart and
                // the stored selection are left as they were.
                if (devices == null || !devices.Any())
                {
                    toastService.ShowInfo("Please select a device to be displayed.");
                    return;
                }

                selectedDevices = devices;
                selectedUnits = units;
                selectedPmSize = pmSize;

                // Clears the old traces and annotations first so the new series replace them
                // instead of piling up.
                await SetupChartAsync();

                foreach (XdOneDevice device in devices)
                {
                    // A device can yield several series, and each one is added as its own trace.
                    List<Scatter> series = await chartService.CreateDataAnalysisTimeSeriesAsync(device, pmSize, units, startDate, endDate, false, ChartType.LINE, chartOptions, welReferencePoint);
                    foreach (Scatter item in series)
                    {
                        await chart.AddTrace(item);
                    }
                }

                // Update chart title
                if (pmSize == PmSizes.TSP)
                {
                    // TSP data is plotted as counts, so the axis shows "Counts" instead of a unit
                    // name.
                    layout.YAxis[0].Title.Text = "Counts";
                }
                else
                {
                    layout.YAxis[0].Title.Text = units.GetDisplayName();
                }
                // React redraws with the changed axis title, which the AddTrace calls alone do not
                // apply.
                await chart.React();
            }
            catch (Exception ex)
            {
                // A failure part way through leaves any traces already added on the chart; the
                // error is logged and shown to the user.
                logger.LogError(ex, "DataAnalysis.DisplayLiveChartAsync");
                toastService.ShowError($"An error has occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// Download image
        /// </summary>
        public async Task DownloadChartAsPngAsync()
        {
            try
            {
                // Save chart as image
                string imageString = await chart.ToImage(ImageFormat.Png, 600, 1000);

                // Does the string contain a comma
                int comma = imageString.IndexOf(',');
                // ToImage returns a data URL whose base64 payload follows the first comma, so
                // everything up to and including that comma is dropped; with no comma the whole
                // string is decoded as base64.
                if (comma >= 0)
                    imageString = imageString.Substring(comma + 1);

                // The time format has no colons, which keeps it valid in a file name.
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                // The file name is appended directly to DataFilePath, so that path has to end with
                // a directory separator for the file to land inside it.
                await File.WriteAllBytesAsync(MultiPlatform.DataFilePath + $"BreatheLite Chart {timestamp}.png", Convert.FromBase64String(imageString));

                toastService.ShowSuccess($"Chart has been saved to {MultiPlatform.DataFilePath}BreatheLite Chart {timestamp}.png");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "DataAnalysis.DownloadChartAsPngAsync");
                toastService.ShowError($"An error has occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// Dark colours are the default, and only DesignThemeModes.Light switches to a white
        /// background with black text.
        /// </summary>
        private async Task RefreshComponentAsync(DesignThemeModes mode)
        {
            string backgroundColor = "#333333";
            string fontColor = "#ffffff";

            if (mode == DesignThemeModes.Light)
            {
                backgroundColor = "#ffffff";
                fontColor = "#000000";
            }

            layout.PlotBgColor = backgroundColor;
            layout.PaperBgColor = backgroundColor;
            layout.Font.Color = fontColor;
            // Indexes 0 are the single axes created in OnInitialized.
            layout.YAxis[0].LineColor = fontColor;
            layout.XAxis[0].LineColor = fontColor;

            // Relayout pushes the changed layout colours, and React then redraws the whole chart
            // with them.
            await chart.Relayout();
            await chart.React();

            // InvokeAsync runs StateHasChanged on the renderer's dispatcher, so this method can be
            // called from outside the component's render context.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Reset the chart
        /// </summary>
        private async Task SetupChartAsync()
        {
            // Errors are caught and reported here rather than rethrown, so DisplayChartAsync still
            // goes on to add the new traces.
            try
            {
                // Update existing
                await chart.Clear();

                // A fresh list replaces the bound data, and clearing Annotations also removes any
                // reference line annotation from the previous display.
                chartData = new List<ITrace>();
                layout.Annotations = new List<Annotation>(); // for the welRef
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "DataAnalysis.SetupChartAsync");
                toastService.ShowError($"An error has occurred: {ex.Message}");
            }
        }

        #endregion
    }
}
