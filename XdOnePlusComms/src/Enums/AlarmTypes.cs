/*
 * Names the two alarm kinds, STEL and TWA, each with display text.
 */
using System.ComponentModel.DataAnnotations;

namespace XdOnePlusComms.Enums
{
    public enum AlarmTypes
    {
        [Display(Name ="STEL")]
        STEL,
        [Display(Name = "TWA")]
        TWA
    }
}
