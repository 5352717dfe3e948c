namespace BreatheLite.Core.Models;

/// <summary>
/// Represents a data point with a date and optional decimal value.
/// </summary>
/// <param name="X">Date/time value</param>
/// <param name="Y">Particulate data</param>
public record DateTimePoint(DateTime X, decimal? Y);
