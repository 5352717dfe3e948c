/*
 * Immutable pair of STEL and TWA alarm threshold values, with a one-line text form.
 */
namespace XdOnePlusComms.Models
{
    public record XdOnePlusAlarmThresholds(float Stel, float Twa)
    {
        public override string ToString() => $"Alarm Thresholds: Stel = {Stel}, Twa = {Twa}";
    }
}
