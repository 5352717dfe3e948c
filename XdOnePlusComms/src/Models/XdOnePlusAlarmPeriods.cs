/*
 * Immutable pair of alarm periods, one for TWA and one for STEL; its text lists STEL first.
 */
namespace XdOnePlusComms.Models
{
    public record XdOnePlusAlarmPeriods(uint TwaPeriod, uint StelPeriod)
    {
        public override string ToString() => $"Alarm Periods: Stel = {StelPeriod}, Twa = {TwaPeriod}";
    }
}
