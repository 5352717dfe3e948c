  /*
   * Shows a recorded video alongside a chart of particulate telemetry and keeps the chart cursor
   * in step with playback. On initialization it loads one hour of telemetry starting at the
   * video's timestamp, builds the video URL from the embedded HTTP server, and then creates the
   * chart from that telemetry. Loading has to finish first because the chart series are built from
   * the loaded list. During playback, time updates are throttled and mapped to a telemetry index
   * by binary search over the shared telemetry list, relative to videoStartTime. Disposal releases
   * the chart and the JavaScript module references.
   */
  using System.Linq.Expressions;
using System.Runtime.InteropServices.JavaScript;

using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Services;
using BreatheLite.Razor.ViewModels;

using Easy.MessageHub;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;

using XdOnePlusComms.Enums;

namespace BreatheLite.Razor.Dialogs;

public partial class VideoPlayerDialog : ComponentBase, IDialogContentComponent<VideoViewModel>, IAsyncDisposable
{
    [CascadingParameter] public FluentDialog Dialog { get; set; }
    [Parameter] public VideoViewModel Content { get; set; }

    public string videoFile = string.Empty;

    // Video overlay properties
    private bool isLoading = false;
    private List<Telemetry> telemetry = new List<Telemetry>();
    private ElementReference videoElement;
    private ElementReference chartCanvas;
    private IJSObjectReference? chartJsModule;
    private IJSObjectReference? chartInstance;
    private IJSObjectReference? videoControlsModule;
    /// <summary>
    /// Starting at -1 makes the first update at 0 s pass the throttle, because |0 - (-1)| = 1 is
    /// not below UpdateThrottleSeconds.
    /// </summary>
    private double lastProcessedVideoTime = -1.0;
    private const double UpdateThrottleSeconds = 1.0;

    // Current telemetry and timestamp
    private Telemetry currentTelemetry = new Telemetry();
    private DateTime currentTimestamp;
    private DateTime videoStartTime;

    [Inject] private IJSRuntime jsRuntime { get; set; } = null!;
    [Inject] private IAppSettingsService appSettingsService { get; set; } = null!;
    [Inject] private ILogger<VideoPlayerDialog> logger { get; set; } = null!;
    [Inject] private EmbeddedHttpServer embeddedHttpServer { get; set; } = null!;
    [Inject] private IMessageHub messageHub { get; set; } = null!;
    [Inject] private ITelemetryService telemetryService { get; set; } = null!;
    [Inject] private IVideoService videoService { get; set; } = null!;
    [Inject] private IToastService toastService { get; set; } = null!;

    /// <summary>
    /// Runs the steps in a fixed order: LoadAsync fills telemetry and videoStartTime, and
    /// InitializeChartAsync then reads them. Each helper logs its own failures, so a failed load
    /// still leads to a chart with empty series.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            isLoading = true;
            await LoadAsync();
            await InitializeChartAsync();
            await InitializeVideoControlsDetectionAsync();
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error initializing video player dialog");
            toastService.ShowError(ex.Message);
        }
    }

    private async Task LoadAsync()
    {
        try
        {
            try
            {
                isLoading = true;
                await InvokeAsync(StateHasChanged);
                // Requests a one-hour window starting at the video's timestamp, in the units
                // stored on the view model.
                telemetry = await telemetryService.GetAsync(Content.SerialNo, Content.TimeStamp, Content.TimeStamp.AddHours(1), Content.Units, utcTime: true);
                videoFile = embeddedHttpServer.GetVideoUrl(Path.GetFileName(Content.Video.FilePath));
                videoStartTime = Content.TimeStamp;
                currentTimestamp = videoStartTime;

                // Selects the sample at or before the video start, so the overlay has values
                // before any time update arrives.
                if (telemetry != null && telemetry.Any())
                {
                    // Set initial telemetry
                    GetCurrentTelemetryAndIndex(0.0);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error loading videos and telemetry data");
            }
        }
        finally
        {
            // Runs even when loading failed, so the loading indicator always clears.
            isLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Reads the playback position from the first video element on the page, then moves the chart
    /// cursor to the matching telemetry sample.
    /// </summary>
    private async Task OnVideoTimeUpdate()
    {
        try
        {
            double currentVideoTime = await jsRuntime.InvokeAsync<double>("eval", "document.querySelector('video').currentTime");

            // Skips updates closer than one second to the last processed time, in either
            // direction. For example, with the last time at 10.0, 10.6 is skipped and 11.2 is
            // processed. A backward seek of more than a second is also processed.
            if (Math.Abs(currentVideoTime - lastProcessedVideoTime) < UpdateThrottleSeconds)
                return;

            lastProcessedVideoTime = currentVideoTime;

            // Update timestamp
            currentTimestamp = videoStartTime.AddSeconds(currentVideoTime);

            // Update chart cursor position
            if (chartJsModule != null && chartInstance != null)
            {
                int dataIndex = GetCurrentTelemetryAndIndex(currentVideoTime);
                await chartJsModule.InvokeVoidAsync("updateChartPosition", chartInstance, dataIndex);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error updating video time and telemetry overlay data");
        }
    }

    private async Task InitializeVideoControlsDetectionAsync()
    {
        try
        {
            // Imports the same script module that the chart uses, and holds it under its own
            // reference so it can be cleaned up separately.
            videoControlsModule = await jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/BreatheLite.Razor/js/videoOverlayInterop.js");
            await videoControlsModule.InvokeVoidAsync("initializeControlsDetection", videoElement);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error initializing video controls detection");
        }
    }

    private async Task CloseAsync()
    {
        await Dialog.CloseAsync(true);
    }

    private async Task InitializeChartAsync()
    {
        try
        {
            chartJsModule = await jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/BreatheLite.Razor/js/videoOverlayInterop.js");

            // Chooses the live, STEL and TWA series for the view model's PM size. The labels are
            // shared across all sizes.
            var (labels, liveData, stelData, twaData) = GetChartDataForPmSize();

            // The returned handle is kept so that later cursor updates and disposal target this
            // chart instance.
            chartInstance = await chartJsModule.InvokeAsync<IJSObjectReference>("createChart",
                chartCanvas, labels, liveData, stelData, twaData, appSettingsService.AppSettings.ShowTimestampsOnVideoChart);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error initializing chart");
        }
    }

    /// <summary>
    /// Builds labels and series in telemetry order, so index i in every array refers to the same
    /// sample. That index is what updateChartPosition receives.
    /// </summary>
    private (string[] labels, float[] liveData, float[] stelData, float[] twaData) GetChartDataForPmSize()
    {
        // Formats timestamps in local time as HH:mm:ss.
        var labels = telemetry.Select(t => t.Timestamp.ToLocalTime().ToString("HH:mm:ss")).ToArray();

        switch (Content.PmSize)
        {
            case PmSizes.PM1:
                var liveData1 = telemetry.Select(t => t.Pm1Live).ToArray();
                var stelData1 = telemetry.Select(t => t.Pm1Stel).ToArray();
                var twaData1 = telemetry.Select(t => t.Pm1Twa).ToArray();
                return (labels, liveData1, stelData1, twaData1);
            case PmSizes.PM25:
                var liveData25 = telemetry.Select(t => t.Pm25Live).ToArray();
                var stelData25 = telemetry.Select(t => t.Pm25Stel).ToArray();
                var twaData25 = telemetry.Select(t => t.Pm25Twa).ToArray();
                return (labels, liveData25, stelData25, twaData25);
            case PmSizes.PM425:
                var liveData425 = telemetry.Select(t => t.Pm425Live).ToArray();
                var stelData425 = telemetry.Select(t => t.Pm425Stel).ToArray();
                var twaData425 = telemetry.Select(t => t.Pm425Twa).ToArray();
                return (labels, liveData425, stelData425, twaData425);
            case PmSizes.PM10:
                var liveData10 = telemetry.Select(t => t.Pm10Live).ToArray();
                var stelData10 = telemetry.Select(t => t.Pm10Stel).ToArray();
                var twaData10 = telemetry.Select(t => t.Pm10Twa).ToArray();
                return (labels, liveData10, stelData10, twaData10);
            default:
                // An unrecognised PM size still returns the full label array, with no data points.
                var emptyData = Array.Empty<float>();
                return (labels, emptyData, emptyData, emptyData);
        }
    }

    /// <summary>
    /// Finds the last telemetry sample whose timestamp is at or before the given video time. It
    /// sets currentTelemetry and returns that sample's index. It returns 0 when there is no
    /// telemetry and -1 if the search throws.
    /// </summary>
    private int GetCurrentTelemetryAndIndex(double videoTimeSeconds)
    {
        try
        {
            if (telemetry == null || !telemetry.Any())
            {
                return 0;
            }

            var targetTime = videoStartTime.AddSeconds(videoTimeSeconds);
            var telemetryData = new Telemetry { Timestamp = targetTime };

            // BinarySearch depends on telemetry being sorted by Timestamp in ascending order,
            // because the comparer looks only at Timestamp.
            int index = telemetry.BinarySearch(telemetryData, Comparer<Telemetry>.Create((a, b) => a.Timestamp.CompareTo(b.Timestamp)));

            if (index >= 0)
            {
                currentTelemetry = telemetry[index];
                return index;
            }

            // On a miss, ~index is the insertion point, so subtracting 1 gives the preceding
            // sample. For example, with samples at 0 s, 5 s and 10 s, a target of 7 s yields ~2,
            // and 2 - 1 = 1 selects the 5 s sample.
            index = ~index - 1;

            // A target before the first sample yields ~0 - 1 = -1, which is clamped to the first
            // sample.
            if (index < 0)
            {
                currentTelemetry = telemetry[0];
                return 0;
            }

            if (index >= telemetry.Count)
            {
                currentTelemetry = telemetry[telemetry.Count - 1];
                return telemetry.Count - 1;
            }

            currentTelemetry = telemetry[index];
            return index;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error finding current telemetry for video time");
        }

        return -1;
    }

    /// <summary>
    /// Disposes the chart instance before its module. The controls module is asked to run cleanup
    /// before its reference is released.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (chartInstance != null)
        {
            await chartInstance.DisposeAsync();
        }

        if (chartJsModule != null)
        {
            await chartJsModule.DisposeAsync();
        }

        if (videoControlsModule != null)
        {
            await videoControlsModule.InvokeVoidAsync("cleanup");
            await videoControlsModule.DisposeAsync();
        }
    }
}
