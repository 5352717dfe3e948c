/*
 * Immutable record of alarm counts, new and total, for STEL and TWA, with a one-line text form for
 * display or logging.
 */
namespace XdOnePlusComms.Models
{
    public record XdOnePlusAlarmsCount(uint NewStel, uint NewTwa, uint TotalStel, uint TotalTwa)
    {
        public override string ToString() => $"New Alarms: Stel = {NewStel}, Twa = {NewTwa}, Total Alarms: Stel = {TotalStel}, Twa = {TotalTwa}";
    }
}
