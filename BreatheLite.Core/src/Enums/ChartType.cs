namespace BreatheLite.Core.Enums;

/// <summary>
/// How chart series are drawn: lines with markers, or markers only.
/// </summary>
public enum ChartType
{
    LINE,
    SCATTER,
}
