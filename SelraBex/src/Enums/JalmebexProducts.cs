/*
 * Lists product types, with a Display name attached to each member.
 */
using System.ComponentModel.DataAnnotations;

namespace SelraBex.Enums
{
    public enum JalmebexProducts
    {
        [Display(Name = "TX8060")]
        XdOne,
        [Display(Name = "TX8061")]
        XdOnePlus
    }
}
