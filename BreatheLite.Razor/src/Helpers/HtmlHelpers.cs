/*
 * Maps compliance results, alarm types, event results and device statuses to hex badge colours.
 * Unmatched enum values fall back to red, except in GetEventResultsBadge, where unlisted event
 * types are orange. Event results arrive as strings and are compared with enum display names, so
 * the colour depends on that text matching exactly.
 */
using XdOnePlusComms.Enums;
using Jalmebex.Particulates.Extensions;
using BreatheLite.Core.Models;

namespace BreatheLite.Razor.Helpers;

public static class HtmlHelpers
{
	private const string ColourGreen = "#20c997";
	private const string ColourOrange = "#fd7e14";
	private const string ColourRed = "#dc3545";
	private const string ColourYellow = "#ffc107";
	public static string GetPillColour(ComplianceCheckResult result)
		=> result switch
		{
			ComplianceCheckResult.Failed => ColourRed,
			ComplianceCheckResult.Pass => ColourGreen,
			_ => ColourRed
		};

	public static string GetAlarmColour(AlarmTypes alarm)
		=> alarm switch
		{
			AlarmTypes.STEL => ColourOrange,
			AlarmTypes.TWA => ColourRed,
			_ => ColourRed
		};

	/// <summary>
	/// Pressure, flow rate and leak check results are coloured as pass or fail; alarm test and
	/// threshold results are coloured by alarm type. A leak check whose result equals Pass's
	/// display name is green, and anything else is red.
	/// </summary>
	public static string GetEventResultsBadge(Jalmebex.Particulates.Enums.EventType eventType, string result)
		=> eventType switch
		{
			Jalmebex.Particulates.Enums.EventType.PressureCheckResult => GetPassResultColour(result),
			Jalmebex.Particulates.Enums.EventType.FlowRateCheckResult => GetPassResultColour(result),
			Jalmebex.Particulates.Enums.EventType.LeakCheckResult => GetPassResultColour(result),
			Jalmebex.Particulates.Enums.EventType.AdvisoryAlarmTestResult => GetAlarmResultColour(result),
			Jalmebex.Particulates.Enums.EventType.MajorAlarmTestResult => GetAlarmResultColour(result),
			Jalmebex.Particulates.Enums.EventType.CheckAlarmThresholdsResult => GetAlarmResultColour(result),
			_ => ColourOrange
		};

	/// <summary>
	/// Fault shares green with NoAlarms, and Startup is the only status shown in yellow.
	/// </summary>
	public static string GetPillColour(Jalmebex.Particulates.Enums.Status status)
		=> status switch
		{
			Jalmebex.Particulates.Enums.Status.MajorAlarm => ColourRed,
			Jalmebex.Particulates.Enums.Status.MajorAlarmAndAdvisoryAlarm => ColourRed,
			Jalmebex.Particulates.Enums.Status.Startup => ColourYellow,
			Jalmebex.Particulates.Enums.Status.AdvisoryAlarm => ColourOrange,
			Jalmebex.Particulates.Enums.Status.NoAlarms => ColourGreen,
			Jalmebex.Particulates.Enums.Status.Fault => ColourGreen,
			_ => ColourRed
		};

	/// <summary>
	/// Matches on display text, so renaming the STEL display name turns these badges red.
	/// </summary>
	private static string GetAlarmResultColour(string result)
		=> result == AlarmTypes.STEL.GetDisplayName()
				? ColourOrange
				: ColourRed;

	/// <summary>
	/// Uses an exact, case-sensitive comparison; any string other than Result.Pass's display name,
	/// including null, is red.
	/// </summary>
	private static string GetPassResultColour(string result)
		=> result == Result.Pass.GetDisplayName()
				? ColourGreen
				: ColourRed;
}
