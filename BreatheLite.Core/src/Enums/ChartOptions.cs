namespace BreatheLite.Core.Enums;

/// <summary>
/// The series a data analysis chart can show.
/// </summary>
public enum ChartOptions
{
    Live,
    Stel,
    Twa,
    Wel,
    MeasuredAverage,
    MonitoringPeriodAverage,
}
