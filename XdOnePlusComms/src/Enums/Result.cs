/*
 * Pass and fail outcome: Fail is 0 and Pass is 1, each with display text.
 */
using System.ComponentModel.DataAnnotations;

namespace XdOnePlusComms.Enums
{
    public enum Result
    {
        [Display(Name = "Fail")]
        Fail,
        [Display(Name = "Pass")]
        Pass
    }
}
