using System.ComponentModel.DataAnnotations;

namespace SelraBex.Enums;

/// <summary>
/// Represents the device models.
/// The [Display] attribute is required to provide the transmission code name.
/// </summary>
public enum Model
{
	/// <summary>
	/// XD/One
	/// </summary>
	[Display(Name = "TX8060")]
	XdOne,

	/// <summary>
	/// XD/One Plus
	/// </summary>
	[Display(Name = "TX8061")]
	XdOnePlus
}
