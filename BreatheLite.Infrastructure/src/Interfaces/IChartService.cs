using BreatheLite.Core.Models;
using Plotly.Blazor.Traces;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using ChartOptions = BreatheLite.Core.Enums.ChartOptions;
using ChartType = BreatheLite.Core.Enums.ChartType;

namespace BreatheLite.Infrastructure.Interfaces;

/// <summary>
/// Provides methods for creating and managing charts for visualizing XD-One+ readings or results.
/// </summary>
public interface IChartService
{
    #region Properties
    
    /// <summary>
    /// The Live Series for the chart being used for live monitoring/readings
    /// </summary>
    public Scatter LiveSeries { get;  }

    /// <summary>
    /// The Live Measured Average Series for the chart being used for live monitoring/readings
    /// </summary>
    public Scatter LiveMeasuredAverageSeries { get;  }

    /// <summary>
    /// The Live STEL Series for the chart being used for live monitoring/readings
    /// </summary>
    public Scatter LiveStelSeries { get;  }

    /// <summary>
    /// The Live TWA series for the chart being used for live monitoring/readings
    /// </summary>
    public Scatter LiveTwaSeries { get;  }

    /// <summary>
    /// The Live STEL Alarm Series for the chart being used for live monitoring/readings
    /// </summary>
    public Scatter LiveStelAlarmSeries { get;  }

    /// <summary>
    /// The Live TWA Alarm series for the chart being used for live monitoring/readings
    /// </summary>
    public Scatter LiveTwaAlarmSeries { get; }
    
    /// <summary>
    /// The Live Series for the Test chart being used for live monitoring in a test
    /// </summary>
    public Scatter TestLiveSeries { get; }

    /// <summary>
    /// The Minimum Series for the chart being used for live monitoring in a test
    /// </summary>
    public Scatter TestMinimumSeries { get; }

    /// <summary>
    /// The Maximum Series for the chart being used for live monitoring in a test
    /// </summary>
    public Scatter TestMaximumSeries { get; }

    #endregion
    /// <summary>
    /// Generates a live XD-One+ chart
    /// </summary>
    public void CreateLiveChart(XdOneDevice device);
    
    /// <summary>
    /// Generates an XD-One+ chart customized for a test
    /// </summary>
    /// <param name="device">the XD-One+ device to chart</param>
    /// <param name="duration">The duration of the test</param>
    /// <param name="minThreshold">The minimum alarm threshold</param>
    /// <param name="maxThreshold">The maximum alarm threshold</param>
    public void CreateTestChart(XdOneDevice device, int duration, double minThreshold, double maxThreshold);
    
    /// <summary>
    /// Generates an XD-One+ chart for data analysis
    /// </summary>
    /// <param name="device">The device to chart</param>
    /// <param name="pmSize">Particle size for plotting</param>
    /// <param name="units">Unit to plot from</param>
    /// <param name="startDate">Start date to chart from</param>
    /// <param name="endDate">End date to chart to</param>
    /// <param name="displayAlarmThresholds">Whether to display alarm thresholds</param>
    /// <param name="chartType">The type of chart to display</param>
    /// <param name="chartOptions">The options to apply to the chart, if any</param>
    /// <param name="referencePoint">The reference point for non-gravimetric mass fractions</param>
    /// <returns>List of scatter charts to display in data analysis</returns>
    public Task<List<Scatter>> CreateDataAnalysisTimeSeriesAsync(XdOneDevice device, PmSizes pmSize, Units units, 
        DateTime startDate, DateTime endDate, bool displayAlarmThresholds, ChartType chartType, 
        IReadOnlyList<ChartOptions> chartOptions, float referencePoint);

    /// <summary>
    /// This method takes a list of telemetry objects that contain particulate data and puts it in a Scatter 
    /// object that is ready to be loaded on an InCab Test
    /// </summary>
    /// <param name="telemetries">List of telemetry objects</param>
    /// <param name="device">The device for which the InCab Test was performed</param>
    /// <param name="inCabTest">The InCab Test</param>
    /// <returns>A list of Scatter Plot objects ready to be loaded onto a component for display</returns>
    List<Scatter> CreateInCabTestTimeSeries(List<Telemetry> telemetries, XdOneDevice device, InCabTest inCabTest);
}
