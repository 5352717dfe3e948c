// Stand-in for the maker's Particulates library (not on any registry): the three enums and the
// one extension that the project calls, nothing more.
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Jalmebex.Particulates.Enums
{
    /// <summary>
    /// Units of a reading. Devices log µg/m³; mg/m³ is the only unit that is converted (÷ 1000).
    /// </summary>
    public enum Units
    {
        [Display(Name = "μg/m³")]
        µg_m3,
        [Display(Name = "mg/m³")]
        mg_m3,
        [Display(Name = "°C")]
        Celsius
    }

    /// <summary>
    /// Outcome of a comms request, of a download job, or the alarm state of a device.
    /// </summary>
    public enum Status
    {
        None,
        OK,
        Nack,
        Error,
        NoMoreData,
        Idle,
        Startup,
        NoAlarms,
        AdvisoryAlarm,
        MajorAlarm,
        MajorAlarmAndAdvisoryAlarm,
        Fault
    }

    /// <summary>
    /// Event codes as the device sends them: event records carry Audit or a test result in their
    /// type byte, alarm records carry ThresholdAlarmDetected (STEL) or FlowAlarmCreated (TWA).
    /// </summary>
    public enum EventType
    {
        None = 0,
        [Display(Name = "Audit")]
        Audit = 1,
        [Display(Name = "Test Result Pass")]
        TestResultPass = 2,
        [Display(Name = "Test Result Error")]
        TestResultError = 3,
        [Display(Name = "Test Result High")]
        TestResultHigh = 4,
        [Display(Name = "Test Result Low")]
        TestResultLow = 5,
        [Display(Name = "Test Result Low Discarded")]
        TestResultLowDiscarded = 6,
        [Display(Name = "Test Result High Discarded")]
        TestResultHighDiscarded = 7,
        [Display(Name = "STEL Alarm")]
        ThresholdAlarmDetected = 0x10,
        [Display(Name = "TWA Alarm")]
        FlowAlarmCreated = 0x11,
        PressureCheckResult = 0x20,
        FlowRateCheckResult,
        LeakCheckResult,
        AdvisoryAlarmTestResult,
        MajorAlarmTestResult,
        CheckAlarmThresholdsResult
    }
}

namespace Jalmebex.Particulates.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The [Display(Name)] text of an enum value, or an empty string where it has none.
        /// </summary>
        public static string GetDisplayName(this Enum enumValue)
            => enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault()?
                   .GetCustomAttribute<DisplayAttribute>()?.GetName() ?? string.Empty;
    }
}
