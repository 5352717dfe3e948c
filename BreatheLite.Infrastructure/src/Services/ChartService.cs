/*
 * Builds Plotly scatter series for particulate readings in three settings: a historical analysis
 * chart assembled from stored telemetry and video records, and a live chart and an in-cab test
 * chart whose series are held as properties and grown in place. For the analysis chart, one pass
 * over the telemetry fills parallel X/Y lists for every candidate series, and the per-kind
 * Generate*Scatter builders then turn the selected lists into Scatter objects. The same builders'
 * device-only overloads create pre-filled series for the live and test pages. The constructor
 * subscribes two message-hub handlers that append one point per message to every series of their
 * chart and then trim the oldest point once a series exceeds its window. CreateLiveChart or
 * CreateTestChart has to run before the matching messages arrive, because the handlers append to
 * the X and Y lists those calls install. The analysis path also shares three float fields across
 * its steps, and resets them at the start of each call.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Core.Enums;
using BreatheLite.Infrastructure.Interfaces;
using Easy.MessageHub;
using Microsoft.Extensions.Logging;
using Plotly.Blazor.Traces;
using Plotly.Blazor.Traces.ScatterLib;
using Plotly.Blazor.Traces.ScatterLib.MarkerLib;

using Jalmebex.Particulates.Extensions;

using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace BreatheLite.Infrastructure.Services
{
    /// <summary>
    /// Implements IChartService and holds two kinds of state: the live and test series, shared
    /// between the public Create methods and the private hub handlers, and scratch fields that only
    /// the analysis path reads and writes.
    /// </summary>
    public sealed class ChartService : IChartService
    {
        #region Bootstrap Text Color CSS Classes
        /// <summary>
        /// Hex colours used as line colours by the pre-filled series for the live and test pages;
        /// this one is for the live reading line. The analysis builders set no colour, so Plotly
        /// assigns those.
        /// </summary>
        private const string PrimaryText = "#0088ce";
        /// <summary>
        /// Line colour for the pre-filled STEL series, the STEL alarm threshold and both in-cab
        /// test minimum lines.
        /// </summary>
        private const string WarningText = "#f6c23e";
        /// <summary>
        /// Line colour for the pre-filled TWA series, the TWA alarm threshold and both in-cab test
        /// maximum lines.
        /// </summary>
        private const string DangerText = "#e74a3b";
        #endregion

        #region Props
        /// <summary>
        /// Source of stored telemetry for the analysis chart, queried by device serial, date range
        /// and units.
        /// </summary>
        private readonly ITelemetryService _telemetryService;
        /// <summary>
        /// Queried only for XdOne model devices, to place video markers on the analysis chart.
        /// </summary>
        private readonly IVideoService _videoService;
        /// <summary>
        /// Used only in the constructor, to subscribe the live and test update handlers.
        /// </summary>
        private readonly IMessageHub _messageHub;
        /// <summary>
        /// Every catch block in the class logs through this with the method name as the message and
        /// then rethrows. A failure inside a Generate helper is therefore logged once by the helper
        /// and again by each caller whose catch it passes through.
        /// </summary>
        private readonly ILogger<ChartService> _logger;

        /// <summary>
        /// Live reading series for the live page. CreateLiveChart replaces it with a pre-filled
        /// series, and UpdateLiveChart then appends to that series' X and Y lists in place rather
        /// than building a new Scatter.
        /// </summary>
        public Scatter LiveSeries { get; private set; }

        public Scatter LiveMeasuredAverageSeries { get; private set; }

        /// <summary>
        /// STEL series on the live page. It stays in step with LiveSeries because each update
        /// appends one point to all five live series and trims each one against the same window.
        /// </summary>
        public Scatter LiveStelSeries { get; private set; }

        /// <summary>
        /// TWA series on the live page, maintained the same way as LiveStelSeries.
        /// </summary>
        public Scatter LiveTwaSeries { get; private set; }

        /// <summary>
        /// STEL alarm threshold line on the live page: a flat line at the device's STEL threshold
        /// that gains one point per live update.
        /// </summary>
        public Scatter LiveStelAlarmSeries { get; private set; }

        /// <summary>
        /// TWA alarm threshold line on the live page, flat at the device's TWA threshold and
        /// extended with every live update.
        /// </summary>
        public Scatter LiveTwaAlarmSeries { get; private set; }

        /// <summary>
        /// Live reading series for the test page. CreateTestChart sizes its pre-filled span from
        /// the test duration, and UpdateTestChart appends to it.
        /// </summary>
        public Scatter TestLiveSeries { get; private set; }

        /// <summary>
        /// Flat line at the test minimum. Its pre-filled points use the minThreshold given to
        /// CreateTestChart, while later updates append the Minimum carried by each message's
        /// InCabTest.
        /// </summary>
        public Scatter TestMinimumSeries { get; private set; }

        /// <summary>
        /// Flat line at the test maximum. It is filled like TestMinimumSeries, but from
        /// maxThreshold and InCabTest.Maximum.
        /// </summary>
        public Scatter TestMaximumSeries { get; private set; }

        /// <summary>
        /// Highest value among the analysis series added so far in one
        /// CreateDataAnalysisTimeSeriesAsync call. It only grows, through CalculateMaxReading, and
        /// it sets the height of the video markers.
        /// </summary>
        private float _maxReading = 0;
        /// <summary>
        /// Mean live reading over the whole queried range, drawn as the flat monitoring-period
        /// average line.
        /// </summary>
        private float _averageReading = 0;
        /// <summary>
        /// Running sum behind CalculateMeasuredAverage. It is reset to 0 at the start of each
        /// analysis call.
        /// </summary>
        private float _measuredReadingSum = 0;

        #endregion

        #region Constructors
        /// <summary>
        /// Stores the dependencies, gives every series property a Scatter so none is null, and
        /// subscribes the two handlers. The series created here get no X or Y lists from this
        /// class; those come from CreateLiveChart and CreateTestChart.
        /// </summary>
        public ChartService(ITelemetryService telemetryService,
                            IVideoService videoService,
                            IMessageHub messageHub,
                            ILogger<ChartService> logger)
        {
            _telemetryService = telemetryService;
            _videoService = videoService;
            _messageHub = messageHub;
            _logger = logger;

            // Live Monitoring
            LiveSeries = new();
            LiveMeasuredAverageSeries = new();
            LiveStelSeries = new();
            LiveTwaSeries = new();
            LiveStelSeries = new();
            LiveTwaAlarmSeries = new();
            LiveStelAlarmSeries = new();

            // Test Monitoring
            TestLiveSeries = new();
            TestMaximumSeries = new();
            TestMinimumSeries = new();

            // Subscribe to messagehub
            _messageHub.Subscribe<Tuple<XdOneDevice, XdOnePlusTelemetry>>(p =>
               UpdateLiveChart(p.Item1, p.Item2));

            // A Tuple with three type arguments is a different type from the two-item tuple above.
            // The hub therefore routes each published message to only one of the two handlers:
            // live messages to UpdateLiveChart and test messages to UpdateTestChart.
            _messageHub.Subscribe<Tuple<XdOneDevice, XdOnePlusTelemetry, InCabTest>>(p =>
               UpdateTestChart(p.Item1, p.Item2, p.Item3));
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Builds the analysis chart for one device and date range. It loads telemetry once and
        /// fills parallel X/Y lists for every candidate series in one pass. It then turns into
        /// Scatter objects only the lists the options ask for, in a fixed order: live, STEL, TWA,
        /// alarm thresholds, WEL reference, measured average, monitoring-period average and finally
        /// video markers. Each added reading series raises _maxReading before the video step reads
        /// it, so the video block must stay last. An XdOne with TSP returns an empty list; any
        /// exception is logged and rethrown.
        /// </summary>
        public async Task<List<Scatter>> CreateDataAnalysisTimeSeriesAsync(XdOneDevice device,
                                                                           PmSizes pmSize,
                                                                           Jalmebex.Particulates.Enums.Units units,
                                                                           DateTime startDate,
                                                                           DateTime endDate,
                                                                           bool displayAlarmThresholds,
                                                                           ChartType chartType,
                                                                           IReadOnlyList<ChartOptions> chartOptions,
                                                                           float referencePoint)
        { 
                try
            {
                // The device is used on every path (model check, serial, thresholds and series
                // names), so null is rejected before any work. Because the check is inside the
                // try, the exception is logged by the catch below before it propagates.
                ArgumentNullException.ThrowIfNull(device);

                // No chart to display for TSP PM size on a video device
                if (device.Model == XdOneModels.XdOne && pmSize == PmSizes.TSP)
                {
                    return new List<Scatter>();
                }

                // Prepare an empty result
                List<Scatter> series = new();

                // Prepare the data sets
                List<object> liveX = new();
                // Each X list is filled together with its Y list in the same loop pass, so every
                // pair stays index-aligned: point i of every series refers to telemetry item i.
                List<object> liveY = new();
                List<object> measuredAverageX = new();
                List<object> measuredAverageY = new();
                List<object> stelX = new();
                List<object> stelY = new();
                List<object> twaX = new();
                List<object> twaY = new();
                List<object> stelThresholdX = new();
                List<object> stelThresholdY = new();
                List<object> twaThresholdX = new();
                List<object> twaThresholdY = new();
                List<object> referenceX = new();
                List<object> referenceY = new();

                // For average series
                List<object> averageX = new();
                List<object> averageY = new();

                // Reset
                _maxReading = 0;
                // These fields outlive the call, so they are cleared before the new range is read.
                // Otherwise the running sum and the maximum from the previous chart would carry
                // over. For example, a previous maximum of 80 would keep the video markers at 88
                // even when this range peaks at 20.
                _measuredReadingSum = 0;
                _averageReading = 0;

                // Retrieve the telemetries
                List<Telemetry> telemetries = await _telemetryService.GetAsync(device.Serial,
                                                                               startDate,
                                                                               endDate,
                                                                               units,
                                                                               false);

                // A null or empty result skips the loop and leaves every list empty. This check
                // also keeps Average from throwing on an empty sequence. Series selected in the
                // options are still added below, but with no points, and _maxReading stays 0.
                if (telemetries != null && telemetries.Count > 0)
                {
                    // Determine the average reading in the required unit
                    _averageReading = telemetries.Average(t => pmSize switch
                    {
                        PmSizes.PM1 => t.Pm1Live,
                        PmSizes.PM25 => t.Pm25Live,
                        PmSizes.PM425 => t.Pm425Live,
                        PmSizes.PM10 => t.Pm10Live,
                        PmSizes.TSP => (float)t.Tsp,
                        _ => 0f
                    });

                    // Divisor passed to CalculateMeasuredAverage. It starts at 1 and is
                    // incremented after each use, so it always equals the number of readings
                    // summed so far; the third telemetry item, for instance, is averaged with
                    // count 3.
                    int count = 1;

                    // Loop over the telemetries and add the appropriate data to the arrays
                    foreach (var telemetry in telemetries)
                    {
                        // Telemetry is plotted in the order the service returns it; unlike
                        // CreateInCabTestTimeSeries, nothing here sorts by timestamp.
                        liveX.Add(telemetry.Timestamp.ToLocalTime());
                        // GenerateLiveReading rounds to 4 decimal places, passes TSP through
                        // unrounded, and returns -1 for an unrecognised PM size. The values stored
                        // here later decide the live series' contribution to _maxReading.
                        liveY.Add(GenerateLiveReading(telemetry, pmSize));

                        stelX.Add(telemetry.Timestamp.ToLocalTime());
                        // For TSP, the STEL and TWA helpers return the TSP value itself. These
                        // lists are filled for every PM size, but further down they become series
                        // only when pmSize is not TSP.
                        stelY.Add(GenerateStelReading(telemetry, pmSize));

                        twaX.Add(telemetry.Timestamp.ToLocalTime());
                        twaY.Add(GenerateTwaReading(telemetry, pmSize));

                        measuredAverageX.Add(telemetry.Timestamp.ToLocalTime());
                        // The live reading is computed again here rather than read back from
                        // liveY, and its rounded value is what enters the running mean. Example:
                        // live readings 10, 20 and 60 give measured averages 10, 15 and 30.
                        measuredAverageY.Add(CalculateMeasuredAverage(GenerateLiveReading(telemetry, pmSize), count));

                        // Add the monitoring period average
                        averageX.Add(telemetry.Timestamp.ToLocalTime());
                        // The same value goes in at every timestamp, so this series draws a flat
                        // line at the range mean. That mean was taken from unrounded readings,
                        // whereas the live points are rounded.
                        averageY.Add(_averageReading);

                        count++;

                        // Add alarm thresholds if required
                        if (displayAlarmThresholds)
                        {
                            // Threshold values are read from the device rather than the telemetry,
                            // so every point is the same and each series is a flat line across the
                            // range. When displayAlarmThresholds is false these lists stay empty
                            // and no threshold series is added.
                            stelThresholdX.Add(telemetry.Timestamp.ToLocalTime());
                            twaThresholdX.Add(telemetry.Timestamp.ToLocalTime());
                            stelThresholdY.Add(GenerateStelAlarmThreshold(device));
                            twaThresholdY.Add(GenerateTwaAlarmThreshold(device));
                        }

                        // Add reference point data
                        if (chartOptions.Contains(ChartOptions.Wel))
                        {
                            // The WEL reference is a flat line at referencePoint. It is filled
                            // only when ChartOptions.Wel is selected; otherwise referencePoint is
                            // not used at all.
                            referenceX.Add(telemetry.Timestamp.ToLocalTime());
                            referenceY.Add(referencePoint);
                        }
                    }
                }

                // Add live series
                if (chartOptions.Contains(ChartOptions.Live))
                {
                    // Determine the max reading for the video icon placement
                    CalculateMaxReading(liveY.Count > 0 ? (float)liveY.Max() : 0);
                    // The maximum taken on the line above compares boxed floats with the default
                    // object comparer and unboxes the result. The Count check sends 0 instead when
                    // the list is empty, for example when no telemetry came back.
                    series.Add(GenerateLiveScatter(liveX, liveY, device, pmSize, chartType));
                }

                // Add the STEL and TWA series
                if (pmSize != PmSizes.TSP)
                {
                    // Add the STEL series
                    if (chartOptions.Contains(ChartOptions.Stel))
                    {
                        // Determine the max reading for the video icon placement
                        CalculateMaxReading(stelY.Count > 0 ? (float)stelY.Max() : 0);
                        // STEL and TWA series are skipped for TSP even when their options are
                        // selected, so the TSP values gathered in stelY and twaY never reach
                        // _maxReading.
                        series.Add(GenerateStelScatter(stelX, stelY, device, pmSize, chartType));
                    }

                    // Add the TWA series
                    if (chartOptions.Contains(ChartOptions.Twa))
                    {
                        // Determine the max reading for the video icon placement
                        CalculateMaxReading(twaY.Count > 0 ? (float)twaY.Max() : 0);
                        // Like the STEL series, the TWA series only raises _maxReading when its
                        // option is selected.
                        series.Add(GenerateTwaScatter(twaX, twaY, device, pmSize, chartType));
                    }
                }

                // Add the alarm threshold series
                if (displayAlarmThresholds && pmSize != PmSizes.TSP)
                {
                    // Both threshold series are added together, and neither passes through
                    // CalculateMaxReading. A threshold above every selected reading can therefore
                    // sit higher than the video markers.
                    series.Add(GenerateStelAlarmThresholdScatter(stelThresholdX, stelThresholdY, device, pmSize, chartType));
                    series.Add(GenerateTwaAlarmThresholdScatter(twaThresholdX, twaThresholdY, device, pmSize, chartType));
                }

                // Add reference point series
                if (chartOptions.Contains(ChartOptions.Wel))
                {
                    // Determine the max reading for the video icon placement
                    CalculateMaxReading(referenceY.Count > 0 ? (float)referenceY.Max() : 0);
                    // The WEL line does count toward _maxReading: a reference point of 50 over
                    // readings that peak at 30 lifts the video markers to 55.
                    series.Add(GenerateReferencePointScatter(referenceX, referenceY, device, pmSize, chartType));
                }

                // Add Measured Sample average
                if (chartOptions.Contains(ChartOptions.MeasuredAverage))
                {
                    // Determine the max reading for the video icon placement
                    CalculateMaxReading(measuredAverageY.Count > 0 ? (float)measuredAverageY.Max() : 0);
                    // The running mean never exceeds the highest reading it includes. It still
                    // raises _maxReading when the live series itself is not selected.
                    series.Add(GenerateMeasuredAverageScatter(measuredAverageX, measuredAverageY, device, pmSize, chartType));
                }

                // Add average series
                if (chartOptions.Contains(ChartOptions.MonitoringPeriodAverage))
                {
                    // Determine the max reading for the video icon placement
                    CalculateMaxReading(averageY.Count > 0 ? (float)averageY.Max() : 0);
                    // Every point equals _averageReading, so this series' maximum is simply the
                    // range mean.
                    series.Add(GenerateAverageScatter(averageX, averageY, device, pmSize, chartType));
                }

                // Check whether it's a video device
                if (device.Model == XdOneModels.XdOne)
                {
                    // Prepare the arrays
                    List<object> videoX = new();
                    List<object> videoY = new();

                    // Retrieve the videos within the date range
                    List<XdOneVideo> videos = await _videoService.GetAsync(device.Serial, startDate, endDate);

                    // A null result adds no video series, while an empty list still adds a video
                    // series with no points.
                    if (videos != null)
                    {
                        foreach (var video in videos)
                        {
                            // Each video becomes one marker at its own local timestamp,
                            // independent of the telemetry timestamps.
                            videoX.Add(video.TimeStamp.ToLocalTime());
                            // All markers share one height, 10% above _maxReading. Example: a
                            // highest selected value of 40 puts them at 44; if no selected series
                            // raised the maximum, they sit at 0.
                            videoY.Add(_maxReading + (_maxReading * 0.1f));
                        }

                        // Add series
                        series.Add(GenerateVideoScatter(videoX, videoY, device));
                    }
                }

                // Series come back in the order of the blocks above, with the video markers last.
                return series;
            }
            catch (Exception e)
            {
                // The bare throw rethrows the same exception with its original stack trace. A
                // failure raised inside a Generate helper has already been logged once there.
                _logger.LogError(e, "ChartService.CreateDataAnalysisTimeSeriesAsync", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Helper method to calculate the max reading for position the video icon
        /// </summary>
        /// <param name="reading"></param>
        private void CalculateMaxReading(float reading)
        {
            // Keeps the running maximum: a reading of 12 after 30 leaves 30. Because the field
            // starts at 0, negative values such as the -1 for an unrecognised PM size never
            // replace it.
            if (reading > _maxReading)
            {
                _maxReading = reading;
            }
        }
        /// <summary>
        /// Builds a thick dashed line named from the device name, the literal WEL and the PM size's
        /// display name, with the same text as hover. It sets no colour, so Plotly assigns one.
        /// </summary>
        private Scatter GenerateReferencePointScatter(List<object> x,
                                                     List<object> y,
                                                     XdOneDevice device,
                                                     PmSizes pmSize,
                                                     ChartType chartType)
        {
            try
            {
                return new Scatter
                {
                    X = x,
                    Y = y,
                    Line = new()
                    {
                        Dash = "dash",
                        Width = 4
                    },
                    HoverText = device.Name + " " + "WEL" + " " + pmSize.GetDisplayName(),
                    Mode = GetModeFlag(chartType),
                    Name = device.Name + " " + "WEL" + " " + pmSize.GetDisplayName()
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateReferencePointScatter", Array.Empty<object>());
                throw;
            }
        }
        /// <summary>
        /// Builds a finished test chart from a telemetry list: the live reading for the test's PM
        /// size plus flat minimum and maximum lines, all on the same timestamps. Unlike the test
        /// page it neither trims to the test duration nor touches the Test* properties. A null list
        /// makes OrderBy throw, which is logged and rethrown; an empty list yields three series
        /// with no points.
        /// </summary>
        public List<Scatter> CreateInCabTestTimeSeries(List<Telemetry> telemetries, XdOneDevice device, InCabTest inCabTest)
        { 
                try
            {
                // Prepare an empty result
                List<Scatter> series = new();

                // Prepare the data sets
                List<object> x = new();
                List<object> reading = new();
                List<object> minX = new();
                List<object> minY = new();
                List<object> maxX = new();
                List<object> maxY = new();

                // Sorting by timestamp draws the line left to right regardless of input order.
                // OrderBy leaves the caller's list itself unchanged.
                foreach (var item in telemetries.OrderBy(x => x.Timestamp).ToList())
                {
                    x.Add(item.Timestamp.ToLocalTime());
                    maxX.Add(item.Timestamp.ToLocalTime());
                    minX.Add(item.Timestamp.ToLocalTime());
                    // The reading is chosen by inCabTest.PmSize rather than the device's PM size,
                    // so this chart follows the size the test was set up with.
                    reading.Add(GenerateLiveReading(item, inCabTest.PmSize));
                    minY.Add(inCabTest.Minimum);
                    maxY.Add(inCabTest.Maximum);
                }

                // Add live series
                series.Add(GenerateLiveScatter(x, reading, device, inCabTest.PmSize, ChartType.LINE));

                // Add min and max scatters
                series.Add(GenerateTestMinScatter(minX, minY, device, inCabTest.PmSize));
                // The minimum and maximum lines come after the live series and take their colours
                // from WarningText and DangerText. For TSP their names stay unset.
                series.Add(GenerateTestMaxScatter(maxX, maxY, device, inCabTest.PmSize));

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.CreateInCabTestTimeSeries", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Creates the initial live chart on the live view page of Breathe Lite
        /// </summary>
        /// <param name="device"></param>
        public void CreateLiveChart(XdOneDevice device)
        { 
                // Replaces all five live series with pre-filled ones. Each holds 299 points, from
                // 300 down to 2 seconds before now, so the first update brings every series to 300
                // and trimming starts with the second. This must run before live telemetry
                // arrives, because UpdateLiveChart appends to the X and Y lists installed here.
                try
            {
                // The live and TWA series are built without a chartType and set no mode. STEL is
                // passed ChartType.LINE, which maps to lines plus markers, and the alarm lines set
                // lines mode themselves.
                LiveSeries = GenerateLiveScatter(device);
                LiveStelSeries = GenerateStelScatter(device, ChartType.LINE);
                LiveTwaSeries = GenerateTwaScatter(device);
                LiveStelAlarmSeries = GenerateStelAlarmThresholdScatter(device);
                LiveTwaAlarmSeries = GenerateTwaAlarmThresholdScatter(device);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.CreateLiveChart", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Creates the initial test chart on the test monitoring page of Breathe Lite
        /// </summary>
        /// <param name="device"></param>
        public void CreateTestChart(XdOneDevice device, int duration, double minThreshold, double maxThreshold)
        { 
                // Like CreateLiveChart, this must run before test messages arrive, because
                // UpdateTestChart appends to the X and Y lists installed here.
                try
            {
                // Calculate the duration
                int seconds = duration * 60;
                // Duration arrives in minutes and is turned into a point count. For example, 10
                // minutes gives 600, so each pre-filled test series holds 599 points.
                // UpdateTestChart later trims with the duration on each message's InCabTest, not
                // with this value.
                TestLiveSeries = GenerateLiveScatter(device, seconds);
                // The minimum and maximum series are flat lines at the given thresholds over the
                // same span as the live test series.
                TestMinimumSeries = GenerateTestMinScatter(device, seconds, minThreshold);
                TestMaximumSeries = GenerateTestMaxScatter(device, seconds, maxThreshold);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.CreateTestChart", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Updates the live chart on the live monitoring page of Breathe Lite
        /// </summary>
        /// <param name="device"></param>
        /// <param name="telemetry"></param>
        private void UpdateLiveChart(XdOneDevice device, XdOnePlusTelemetry telemetry)
        {
            try
            {
                // A message with a null device or null telemetry is ignored without logging
                // anything.
                if (device != null && telemetry != null)
                {
                    // Update time axis
                    LiveSeries.X.Add(telemetry.Timestamp.ToLocalTime());
                    // The same timestamp goes to all five series, so their X lists grow together
                    // and the trim below removes matching points.
                    LiveStelSeries.X.Add(telemetry.Timestamp.ToLocalTime());
                    LiveTwaSeries.X.Add(telemetry.Timestamp.ToLocalTime());
                    LiveStelAlarmSeries.X.Add(telemetry.Timestamp.ToLocalTime());
                    LiveTwaAlarmSeries.X.Add(telemetry.Timestamp.ToLocalTime());

                    // Update y axis
                    LiveSeries.Y.Add(GenerateLiveReading(telemetry, device.PmSize));
                    // Readings follow the device's configured PM size. The threshold points repeat
                    // the thresholds on the device object in each message, so a changed threshold
                    // shows as a step from that point on.
                    LiveStelSeries.Y.Add(GenerateStelReading(telemetry, device.PmSize));
                    LiveTwaSeries.Y.Add(GenerateTwaReading(telemetry, device.PmSize));
                    LiveStelAlarmSeries.Y.Add(GenerateStelAlarmThreshold(device));
                    LiveTwaAlarmSeries.Y.Add(GenerateTwaAlarmThreshold(device));

                    // Update the chart and remove anything that goes past 5 minutes
                    RemoveExpiredLiveData();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.UpdateLiveChart", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Updates the live chart on the test monitoring page of Breathe Lite
        /// </summary>
        /// <param name="device"></param>
        /// <param name="telemetry"></param>
        private void UpdateTestChart(XdOneDevice device, XdOnePlusTelemetry telemetry, InCabTest inCabTest)
        {
            try
            {
                // Only the device is checked here. Telemetry and inCabTest are dereferenced
                // directly, so a null in either one ends in the catch, where it is logged and
                // rethrown.
                if (device != null)
                {
                    // Update time axis
                    TestLiveSeries.X.Add(telemetry.Timestamp.ToLocalTime());
                    // Timestamps and values are appended in the same order to all three series,
                    // which keeps their indices aligned.
                    TestMinimumSeries.X.Add(telemetry.Timestamp.ToLocalTime());
                    TestMaximumSeries.X.Add(telemetry.Timestamp.ToLocalTime());

                    // Update y axis
                    TestLiveSeries.Y.Add(GenerateLiveReading(telemetry, device.PmSize));
                    // The limits are re-read from each message, so a change to the test's minimum
                    // or maximum appears from the next point onward. The live reading above uses
                    // device.PmSize, not inCabTest.PmSize.
                    TestMinimumSeries.Y.Add(inCabTest.Minimum);
                    // The trim below turns inCabTest.Duration from minutes into a point count: a
                    // 5-minute test keeps 300 points per series.
                    TestMaximumSeries.Y.Add(inCabTest.Maximum);

                    // Update the chart and remove anything that goes past the duration.
                    RemoveExpiredTestData(inCabTest.Duration * 60);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.UpdateTestChart", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// For the live monitoring page, this method ensures only the last five minutes of data is displayed
        /// </summary>
        /// <param name="duration"></param>
        private void RemoveExpiredLiveData(int duration = 300)
        {
            try
            {
                // Each series is checked on its own and loses at most its oldest point per call.
                // Since every update adds exactly one point, a full series holds duration points:
                // with the default 300, the 301st point evicts the first. The window counts
                // points, not elapsed time.
                if (LiveSeries.X.Count > duration)
                {
                    // X and Y lose index 0 together, so timestamps stay paired with their values.
                    LiveSeries.X.RemoveAt(0);
                    LiveSeries.Y.RemoveAt(0);
                }

                if (LiveStelSeries.X.Count > duration)
                {
                    LiveStelSeries.X.RemoveAt(0);
                    LiveStelSeries.Y.RemoveAt(0);
                }

                if (LiveTwaSeries.X.Count > duration)
                {
                    LiveTwaSeries.X.RemoveAt(0);
                    LiveTwaSeries.Y.RemoveAt(0);
                }

                if (LiveStelAlarmSeries.X.Count > duration)
                {
                    LiveStelAlarmSeries.X.RemoveAt(0);
                    LiveStelAlarmSeries.Y.RemoveAt(0);
                }

                if (LiveTwaAlarmSeries.X.Count > duration)
                {
                    LiveTwaAlarmSeries.X.RemoveAt(0);
                    LiveTwaAlarmSeries.Y.RemoveAt(0);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.RemoveExpiredLiveData", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// For the test monitoring page, this method ensures only data within the test duration is displayed
        /// </summary>
        /// <param name="duration"></param>
        private void RemoveExpiredTestData(int duration)
        {
            try
            {
                // Follows the same rule as the live trim: the window is the point count passed in
                // by UpdateTestChart, and each series loses at most its oldest point per call.
                if (TestLiveSeries.X.Count > duration)
                {
                    TestLiveSeries.X.RemoveAt(0);
                    TestLiveSeries.Y.RemoveAt(0);
                }

                if (TestMinimumSeries.X.Count > duration)
                {
                    TestMinimumSeries.X.RemoveAt(0);
                    TestMinimumSeries.Y.RemoveAt(0);
                }

                if (TestMaximumSeries.X.Count > duration)
                {
                    TestMaximumSeries.X.RemoveAt(0);
                    TestMaximumSeries.Y.RemoveAt(0);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.RemoveExpiredTestData", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Helper method to generate a live reading
        /// </summary>
        /// <param name="telemetry"></param>
        /// <param name="pmSize"></param>
        /// <returns></returns>
        private static float GenerateLiveReading(Telemetry telemetry, PmSizes pmSize) => pmSize switch
        {
            PmSizes.PM1 => (float)System.Math.Round(telemetry.Pm1Live, 4),
            PmSizes.PM25 => (float)System.Math.Round(telemetry.Pm25Live, 4),
            PmSizes.PM425 => (float)System.Math.Round(telemetry.Pm425Live, 4),
            PmSizes.PM10 => (float)System.Math.Round(telemetry.Pm10Live, 4),
            PmSizes.TSP => (float)telemetry.Tsp,
            _ => -1
        };

        /// <summary>
        /// Helper method to generate a live reading
        /// </summary>
        /// <param name="telemetry"></param>
        /// <param name="pmSize"></param>
        /// <returns></returns>
        private static float GenerateLiveReading(XdOnePlusTelemetry telemetry, PmSizes pmSize) => pmSize switch
        {
            PmSizes.PM1 => (float)System.Math.Round(telemetry.Pm1Live, 4),
            PmSizes.PM25 => (float)System.Math.Round(telemetry.Pm25Live, 4),
            PmSizes.PM425 => (float)System.Math.Round(telemetry.Pm425Live, 4),
            PmSizes.PM10 => (float)System.Math.Round(telemetry.Pm10Live, 4),
            PmSizes.TSP => (float)telemetry.Tsp,
            _ => -1
        };

        /// <summary>
        /// Helper method to generate the STEL reading
        /// </summary>
        /// <param name="telemetry"></param>
        /// <param name="pmSize"></param>
        /// <returns></returns>
        private static float GenerateStelReading(Telemetry telemetry, PmSizes pmSize) => pmSize switch
        {
            PmSizes.PM1 => (float)System.Math.Round(telemetry.Pm1Stel, 4),
            PmSizes.PM25 => (float)System.Math.Round(telemetry.Pm25Stel, 4),
            PmSizes.PM425 => (float)System.Math.Round(telemetry.Pm425Stel, 4),
            PmSizes.PM10 => (float)System.Math.Round(telemetry.Pm10Stel, 4),
            PmSizes.TSP => (float)telemetry.Tsp,
            _ => -1
        };

        /// <summary>
        /// Helper method to generate the STEL reading
        /// </summary>
        /// <param name="telemetry"></param>
        /// <param name="pmSize"></param>
        /// <returns></returns>
        private static float GenerateStelReading(XdOnePlusTelemetry telemetry, PmSizes pmSize) => pmSize switch
        {
            PmSizes.PM1 => (float)System.Math.Round(telemetry.Pm1Stel, 4),
            PmSizes.PM25 => (float)System.Math.Round(telemetry.Pm25Stel, 4),
            PmSizes.PM425 => (float)System.Math.Round(telemetry.Pm425Stel, 4),
            PmSizes.PM10 => (float)System.Math.Round(telemetry.Pm10Stel, 4),
            PmSizes.TSP => (float)telemetry.Tsp,
            _ => -1
        };

        /// <summary>
        /// Helper method to generate the TWA reading
        /// </summary>
        /// <param name="telemetry"></param>
        /// <param name="pmSize"></param>
        /// <returns></returns>
        private static float GenerateTwaReading(Telemetry telemetry, PmSizes pmSize) => pmSize switch
        {
            PmSizes.PM1 => (float)System.Math.Round(telemetry.Pm1Twa, 4),
            PmSizes.PM25 => (float)System.Math.Round(telemetry.Pm25Twa, 4),
            PmSizes.PM425 => (float)System.Math.Round(telemetry.Pm425Twa, 4),
            PmSizes.PM10 => (float)System.Math.Round(telemetry.Pm10Twa, 4),
            PmSizes.TSP => (float)telemetry.Tsp,
            _ => -1
        };
        /// <summary>
        /// Helper method to generate the TWA reading
        /// </summary>
        /// <param name="telemetry"></param>
        /// <param name="pmSize"></param>
        /// <returns></returns>
        private static float GenerateTwaReading(XdOnePlusTelemetry telemetry, PmSizes pmSize) => pmSize switch
        {
            PmSizes.PM1 => (float)System.Math.Round(telemetry.Pm1Twa, 4),
            PmSizes.PM25 => (float)System.Math.Round(telemetry.Pm25Twa, 4),
            PmSizes.PM425 => (float)System.Math.Round(telemetry.Pm425Twa, 4),
            PmSizes.PM10 => (float)System.Math.Round(telemetry.Pm10Twa, 4),
            PmSizes.TSP => (float)telemetry.Tsp,
            _ => -1
        };

        /// <summary>
        /// Helper method to generate the STEL alarm threshold
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private static float GenerateStelAlarmThreshold(XdOneDevice device) => device.StelThreshold;

        /// <summary>
        /// Helper method to generate the TWA alarm threshold
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private static float GenerateTwaAlarmThreshold(XdOneDevice device) => device.TwaThreshold;

        /// <summary>
        /// Generates the live Breathelite Plotly scatter line using the specified pmsize
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="device"></param>
        /// <param name="pmSize"></param>
        /// <param name="chartType"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateLiveScatter(List<object> x, List<object> y, XdOneDevice device, PmSizes pmSize, ChartType chartType)
        {
            // Builds the main reading line from lists the caller supplies: solid, width 2, gaps
            // not connected, and mode taken from chartType. The name is the device name plus a PM
            // label and doubles as hover text.
            try
            {
                // Common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    X = x,
                    Y = y,
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth
                    },
                    ConnectGaps = false,
                    Mode = GetModeFlag(chartType)
                };

                // Specified values
                switch (pmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.TSP:
                        series.Name = device.Name + " TSP";
                        series.HoverText = series.Name;
                        break;

                    // An unrecognised PM size still produces a series, named with the suffix Error
                    // instead of throwing.
                    default:
                        series.Name = device.Name + " " + "Error";
                        series.HoverText = series.Name;
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateLiveScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the initial live Breathelite scatter line to display on the first page load, with placeholder x and y axis data points
        /// </summary>
        /// <param name="device"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateLiveScatter(XdOneDevice device, int duration = 300)
        {
            // Builds the pre-filled live line in PrimaryText across duration seconds: duration-1
            // timestamps ending 2 seconds ago, every value 0. No mode is set, and the hover text
            // stays Live except for TSP.
            try
            {
                // Common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth,
                        Color = PrimaryText
                    },
                    X = GenerateFakeXAxisData(duration),
                    Y = GenerateFakeYAxisData(0, duration),
                    HoverText = "Live"
                };

                // Specified values
                switch (device.PmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0";
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5";
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25";
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10";
                        break;
                    
                    // TSP is the only case that replaces the Live hover text, setting it to the
                    // series name.
                    case PmSizes.TSP:
                        series.Name = device.Name + " TSP";
                        series.HoverText = series.Name;
                        break;

                    default:
                        series.Name = device.Name + " " + "Error";
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateLiveScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the Breathelite STEL Plotly scatter line using the specified pmsize
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="device"></param>
        /// <param name="pmSize"></param>
        /// <param name="chartType"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateStelScatter(List<object> x, List<object> y, XdOneDevice device, PmSizes pmSize, ChartType chartType)
        {
            // Builds the STEL line from supplied lists. Its hover text is the fixed word STEL
            // except for TSP, where the series is named plain TSP without STEL and the hover
            // repeats that name.
            try
            {
                // Common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    X = x,
                    Y = y,
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth
                    },
                    HoverText = "STEL",
                    Mode = GetModeFlag(chartType),
                };

                // Specified values
                switch (pmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 STEL";
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 STEL";
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 STEL";
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 STEL";
                        break;

                    // CreateDataAnalysisTimeSeriesAsync never requests this builder for TSP, so
                    // this case is reached only through other callers.
                    case PmSizes.TSP:
                        series.Name = device.Name + " " + "TSP";
                        series.HoverText = series.Name;
                        break;

                    default:
                        series.Name = device.Name + " " + "Error STEL";
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateStelScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the initial Breathelite STEL scatter line, with placeholder x and y axis data points
        /// </summary>
        /// <param name="device"></param>
        /// <param name="chartType"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateStelScatter(XdOneDevice device, ChartType chartType)
        {
            // Builds the pre-filled STEL line in WarningText over the default 300-second span,
            // which is 299 points at 0. For every PM size the hover text matches the name.
            try
            { 
                // Common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth,
                        Color = WarningText
                    },
                    X = GenerateFakeXAxisData(),
                    Y = GenerateFakeYAxisData(0),
                    Mode = GetModeFlag(chartType),
                };

                // Specified values
                switch (device.PmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 STEL";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 STEL";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 STEL";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 STEL";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.TSP:
                        series.Name = device.Name + " TSP";
                        series.HoverText = series.Name;
                        break;

                    default:
                        series.Name = device.Name + " " + "Error STEL";
                        series.HoverText = series.Name;
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateStelScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the video in-line Plotly marker
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateVideoScatter(List<object> x, List<object> y, XdOneDevice device)
        {
            // Builds markers only, as right-pointing arrows of size 30 in one fixed colour, so
            // each video appears as a separate icon at the given x and y. The caller sets every y
            // above the highest plotted reading.
            try
            {
                // Common properties
                const int markerSize = 30;
                return new Scatter
                {
                    X = x,
                    Y = y,
                    Marker = new()
                    {
                        Symbol = SymbolEnum.ArrowRight,
                        Size = markerSize,
                        Color = "#20c997"
                    },
                    ConnectGaps = false,
                    Mode = ModeFlag.Markers,
                    Name = device.Name + " Video"
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateVideoScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the Breathelite TWA Plotly scatter line using the specified pmsize
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="device"></param>
        /// <param name="pmSize"></param>
        /// <param name="chartType"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateTwaScatter(List<object> x, List<object> y, XdOneDevice device, PmSizes pmSize, ChartType chartType)
        {
            // Has the same shape as the STEL builder, but the name comes from a switch expression
            // and Mode is set after it; TSP is named plain TSP.
            try
            {
                // Common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    X = x,
                    Y = y,
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth
                    },
                    HoverText = "TWA"
                };

                // Specified values
                series.Name = pmSize switch
                {
                    PmSizes.PM1 => device.Name + " PM 1.0 TWA",
                    PmSizes.PM25 => device.Name + " PM 2.5 TWA",
                    PmSizes.PM425 => device.Name + " PM 4.25 TWA",
                    PmSizes.PM10 => device.Name + " PM 10 TWA",
                    PmSizes.TSP => device.Name + " " + "TSP",
                    _ => device.Name + " " + "Error TWA"
                };

                series.Mode = GetModeFlag(chartType);

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateTwaScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the initial Breathelite TWA scatter line, with placeholder x and y data points
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateTwaScatter(XdOneDevice device)
        {
            // Builds the pre-filled TWA line in DangerText with 299 zero points. Unlike the
            // pre-filled STEL line it sets no mode, and CreateLiveChart passes it no chartType.
            try
            {
                // Common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth,
                        Color = DangerText
                    },
                    X = GenerateFakeXAxisData(),
                    Y = GenerateFakeYAxisData(0)
                };

                // Specified values
                switch (device.PmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 TWA";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 TWA";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 TWA";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 TWA";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.TSP:
                        series.Name = device.Name + " " + "TSP";
                        series.HoverText = series.Name;
                        break;

                    default:
                        series.Name = device.Name + " " + "Error TWA";
                        series.HoverText = series.Name;
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateTwaScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the STEL alarm threshold line using the specified pm size
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="device"></param>
        /// <param name="pmSize"></param>
        /// <param name="chartType"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateStelAlarmThresholdScatter(List<object> x, List<object> y, XdOneDevice device, PmSizes pmSize, ChartType chartType)
        {
            // Builds the STEL threshold as a thicker, width-4 dash-dot line with hover text STEL
            // Alarm. The caller supplies y values that repeat the device's STEL threshold at every
            // timestamp.
            try
            {
                // Generate the common properties
                const int lineWidth = 4;
                Scatter series = new()
                {
                    X = x,
                    Y = y,
                    Line = new()
                    {
                        Dash = "dashdot",
                        Width = lineWidth
                    },
                    HoverText = "STEL Alarm",
                    Mode = GetModeFlag(chartType)
                };

                // Generate the specified values
                switch (pmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 STEL Alarm Threshold";
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 STEL Alarm Threshold";
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 STEL Alarm Threshold";
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 STEL Alarm Threshold";
                        break;

                    // Name stays unset for TSP; CreateDataAnalysisTimeSeriesAsync never requests
                    // threshold series for TSP.
                    case PmSizes.TSP:
                        // Not applicable.
                        break;

                    default:
                        series.Name = device.Name + " " + "Error STEL Alarm Threshold";
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateStelAlarmThresholdScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the initial STEL alarm threshold line using the device pm size, with placeholder x and y axis data points
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateStelAlarmThresholdScatter(XdOneDevice device)
        {
            // Builds the pre-filled threshold line in lines mode and WarningText, flat at the
            // device's STEL threshold over 299 points, so the threshold shows before any telemetry
            // arrives. Each live update then appends the same threshold again.
            try
            {
                // Generate the common properties
                const int lineWidth = 4;
                Scatter series = new()
                {
                    Mode = ModeFlag.Lines,
                    Line = new()
                    {
                        Dash = "dashdot",
                        Width = lineWidth,
                        Color = WarningText
                    },
                    X = GenerateFakeXAxisData(),
                    Y = GenerateFakeYAxisData(device.StelThreshold)
                };

                // Generate the specified values
                switch (device.PmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 STEL Alarm Threshold";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 STEL Alarm Threshold";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 STEL Alarm Threshold";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 STEL Alarm Threshold";
                        series.HoverText = series.Name;
                        break;

                    // For TSP both the name and the hover text stay unset.
                    case PmSizes.TSP:
                        // Not applicable.
                        break;

                    default:
                        series.Name = device.Name + " " + "Error STEL Alarm Threshold";
                        series.HoverText = series.Name;
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateStelAlarmThresholdScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the TWA alarm threshold line using the specified pm size
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="device"></param>
        /// <param name="pmSize"></param>
        /// <param name="chartType"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateTwaAlarmThresholdScatter(List<object> x, List<object> y, XdOneDevice device, PmSizes pmSize, ChartType chartType)
        {
            // Mirrors the STEL alarm builder, with TWA naming and the hover text TWA Alarm.
            try
            {
                // Generate the common properties
                const int lineWidth = 4;
                Scatter series = new()
                {
                    X = x,
                    Y = y,
                    Line = new()
                    {
                        Dash = "dashdot",
                        Width = lineWidth
                    },
                    HoverText = "TWA Alarm",
                    Mode = GetModeFlag(chartType)
                };

                // Generate the specified values
                switch (pmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 TWA Alarm Threshold";
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 TWA Alarm Threshold";
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 TWA Alarm Threshold ";
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 TWA Alarm Threshold";
                        break;

                    case PmSizes.TSP:
                        // Not applicable.
                        break;

                    default:
                        series.Name = device.Name + " " + "Error TWA Alarm Threshold";
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateTwaAlarmThresholdScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the initial threshold alarm TWA line using the device pm size, with placeholder x and y axis data points
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateTwaAlarmThresholdScatter(XdOneDevice device)
        {
            // Builds a flat line at device.TwaThreshold in DangerText, lines only, over the same
            // 299-point span as the other pre-filled live series.
            try
            {
                // Generate the common properties
                const int lineWidth = 4;
                Scatter series = new()
                {
                    Mode = ModeFlag.Lines,
                    Line = new()
                    {
                        Dash = "dashdot",
                        Width = lineWidth,
                        Color = DangerText
                    },
                    X = GenerateFakeXAxisData(),
                    Y = GenerateFakeYAxisData(device.TwaThreshold)
                };

                // Generate the specified values
                switch (device.PmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 TWA Alarm Threshold";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 TWA Alarm Threshold";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 TWA Alarm Threshold ";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 TWA Alarm Threshold";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.TSP:
                        // Not applicable.
                        break;

                    default:
                        series.Name = device.Name + " " + "Error TWA Alarm Threshold";
                        series.HoverText = series.Name;
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateTwaAlarmThresholdScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the initial test chart minimum line, with placeholder x and y axis data points
        /// </summary>
        /// <param name="device"></param>
        /// <param name="duration"></param>
        /// <param name="yThreshold"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateTestMinScatter(XdOneDevice device, int duration, double yThreshold = 0)
        {
            // Builds the pre-filled minimum line with duration-1 points at yThreshold; a 5-minute
            // test (300) gives 299 points. yThreshold defaults to 0 when omitted, and no mode is
            // set.
            try
            {
                // Generate the common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    Line = new()
                    {
                        Dash = "solid", Width = lineWidth,
                        Color = WarningText
                    },
                    X = GenerateFakeXAxisData(duration),
                    Y = GenerateFakeYAxisData(yThreshold, duration)
                };

                // Generate the specified values
                switch (device.PmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 Minimum";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 Minimum";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 Minimum";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 Minimum";
                        series.HoverText = series.Name;
                        break;

                    // For TSP both the name and the hover text stay unset.
                    case PmSizes.TSP:
                        // Not applicable.
                        break;

                    default:
                        series.Name = device.Name + " " + "Error Minimum";
                        series.HoverText = series.Name;
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateTestMinScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the In-cab test minimum line using the specified pm size
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="device"></param>
        /// <param name="pmSize"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateTestMinScatter(List<object> x, List<object> y, XdOneDevice device, PmSizes pmSize)
        {
            // Builds the minimum line for a finished test, with fixed hover text Minimum and a
            // name derived from the PM size. The caller fills y with InCabTest.Minimum repeated
            // once per timestamp.
            try
            {
                // Generate the common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    X = x,
                    Y = y,
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth,
                        Color = WarningText
                    },
                    HoverText = "Minimum"
                };

                // Generate the specified values
                switch (pmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 Minimum";
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 Minimum";
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 Minimum";
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 Minimum";
                        break;

                    case PmSizes.TSP:
                        // Not applicable.
                        break;

                    default:
                        series.Name = device.Name + " " + "Error Minimum";
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateTestMinScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the initial test chart maximum line, with placeholder x and y axis data points
        /// </summary>
        /// <param name="device"></param>
        /// <param name="duration"></param>
        /// <param name="yThreshold"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateTestMaxScatter(XdOneDevice device, int duration, double yThreshold = 0)
        {
            // Counterpart of the pre-filled minimum line, coloured with DangerText and flat at the
            // maximum threshold.
            try
            {
                // Generate the common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth,
                        Color = DangerText
                    },
                    X = GenerateFakeXAxisData(duration),
                    Y = GenerateFakeYAxisData(yThreshold, duration)
                };

                // Generate the specified values
                switch (device.PmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 Maximum";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 Maximum";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 Maximum";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 Maximum";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.TSP:
                        // Not applicable.
                        break;

                    default:
                        series.Name = device.Name + " " + "Error Maximum";
                        series.HoverText = series.Name;
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateTestMaxScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the in-cab test maximum line using the specified pm size
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="device"></param>
        /// <param name="pmSize"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateTestMaxScatter(List<object> x, List<object> y, XdOneDevice device, PmSizes pmSize)
        {
            // Builds the maximum line for a finished test, with fixed hover text Maximum. The
            // caller fills y with InCabTest.Maximum repeated once per timestamp.
            try
            {
                // Generate the common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    X = x,
                    Y = y,
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth,
                        Color = DangerText
                    },
                    HoverText = "Maximum"
                };

                // Generate the specified values
                switch (pmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 Maximum";
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 Maximum";
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 Maximum";
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 Maximum";
                        break;

                    case PmSizes.TSP:
                        // Not applicable.
                        break;

                    default:
                        series.Name = device.Name + " " + "Error Maximum";
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateTestMaxScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the Breathelite Measured Average Plotly scatter line using the specified pmsize
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="device"></param>
        /// <param name="pmSize"></param>
        /// <param name="chartType"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateMeasuredAverageScatter(List<object> x,
                                                      List<object> y,
                                                      XdOneDevice device,
                                                      PmSizes pmSize,
                                                      ChartType chartType)
        {
            // Builds the running-mean line with the same styling as the live line; its name ends
            // with Measured Average and also serves as hover text. It names TSP too, because the
            // analysis path adds this series for any PM size.
            try
            {
                // Common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    X = x,
                    Y = y,
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth
                    },
                    ConnectGaps = false,
                    Mode = GetModeFlag(chartType)
                };

                // Specified values
                switch (pmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 Measured Average";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 Measured Average";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 Measured Average";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 Measured Average";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.TSP:
                        series.Name = device.Name + " TSP" + " " + "Measured Average";
                        series.HoverText = series.Name;
                        break;

                    default:
                        series.Name = device.Name + " " + "Error";
                        series.HoverText = series.Name;
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateLiveScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the Breathelite Average Plotly scatter line using the specified pmsize
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="device"></param>
        /// <param name="pmSize"></param>
        /// <param name="chartType"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Scatter GenerateAverageScatter(List<object> x,
                                              List<object> y,
                                              XdOneDevice device,
                                              PmSizes pmSize,
                                              ChartType chartType)
        {
            // Builds the flat monitoring-period average line, styled like the live line; its name
            // ends with Monitoring Period Average and also serves as hover text.
            try
            {
                // Common properties
                const int lineWidth = 2;
                Scatter series = new()
                {
                    X = x,
                    Y = y,
                    Line = new()
                    {
                        Dash = "solid",
                        Width = lineWidth
                    },
                    ConnectGaps = false,
                    Mode = GetModeFlag(chartType)
                };

                // Specified values
                switch (pmSize)
                {
                    case PmSizes.PM1:
                        series.Name = device.Name + " PM 1.0 Monitoring Period Average";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM25:
                        series.Name = device.Name + " PM 2.5 Monitoring Period Average";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM425:
                        series.Name = device.Name + " PM 4.25 Monitoring Period Average";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.PM10:
                        series.Name = device.Name + " PM 10 Monitoring Period Average";
                        series.HoverText = series.Name;
                        break;

                    case PmSizes.TSP:
                        series.Name = device.Name + " TSP" + " " + "Monitoring Period Average";
                        series.HoverText = series.Name;
                        break;

                    default:
                        series.Name = device.Name + " " + "Error";
                        series.HoverText = series.Name;
                        break;
                }

                return series;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateLiveScatter", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates the list of dates required to display on the chart at initial live monitoring page load
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        private List<object> GenerateFakeXAxisData(int duration = 300)
        {
            try
            {
                List<object> axisData = new();
                // The loop counts down from duration to 2, giving duration-1 timestamps, oldest
                // first, from duration seconds ago up to 2 seconds ago. A duration of 1 or less
                // returns an empty list; 300 gives 299 points.
                for (int i = duration; i > 1; i--)
                {
                    // DateTime.Now is read on each pass, so neighbouring points can be slightly
                    // more than a second apart. Local time matches the ToLocalTime conversion
                    // applied to incoming telemetry.
                    axisData.Add(DateTime.Now.AddSeconds(-i));
                }
                return axisData;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateFakeXAxisData", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Generates an initial level for the chart value series at initial live monitoring page load
        /// </summary>
        /// <param name="initialValue"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        private List<object> GenerateFakeYAxisData(double initialValue, int duration = 300)
        {
            try
            {
                List<object> axisData = new();
                // Uses the same loop bounds as GenerateFakeXAxisData, so both lists get duration-1
                // entries that pair up index for index, provided callers pass the same duration to
                // both.
                for (int i = duration; i > 1; i--)
                {
                    axisData.Add(initialValue);
                }
                return axisData;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ChartService.GenerateFakeYAxisData", Array.Empty<object>());
                throw;
            }
        }

        /// <summary>
        /// Helper method to get the mode flag for the chart
        /// </summary>
        /// <param name="chartType"></param>
        /// <returns></returns>
        private static ModeFlag GetModeFlag(ChartType chartType)
        {
            // Defaults to line and markers
            ModeFlag mode = ModeFlag.Lines | ModeFlag.Markers;

            // Check for scatter chart
            if (chartType == ChartType.SCATTER)
            {
                // Only SCATTER drops the connecting lines; every other ChartType, LINE included,
                // keeps lines plus markers.
                mode = ModeFlag.Markers;
            }

            return mode;
        }

        /// <summary>
        /// Helper method to calculate the measured average
        /// </summary>
        /// <param name="reading"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private float CalculateMeasuredAverage(float reading, int count)
        {
            // CreateDataAnalysisTimeSeriesAsync meets the conditions below by zeroing the sum
            // before its loop and starting its counter at 1.
            _measuredReadingSum += reading;
            // Running mean of every reading passed in since the last reset, rounded to 4 places.
            // _measuredReadingSum holds the running sum, not the mean. For example, readings 2, 4 and
            // 9 with count 1, 2, 3 give 2, 3 and 5. The caller must pass count as 1, 2, 3 and so
            // on, in step with the readings added, and must clear _measuredReadingSum first, or the
            // sum carries over from the previous chart.
            return (float)System.Math.Round(_measuredReadingSum / count, 4);
        }
        #endregion
    }
}
