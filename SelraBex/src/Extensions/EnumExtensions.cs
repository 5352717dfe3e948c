using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SelraBex.Extensions;

/// <summary>
/// Provides extension methods for working with enumeration values, such as
/// retrieving transmission codes associated with enum members.
/// </summary>
public static class EnumExtensions
{
	/// <summary>
	/// Retrieves the transmission code associated with the specified enum
	/// value.
	/// </summary>
	/// <param name="enumValue"></param>
	/// <returns></returns>
	public static string GetTxCode(this Enum enumValue)
	{
		// Reads the member's [Display] Name, so Model.XdOne yields "TX8060"; an enum member
		// without a [Display] Name throws instead of returning null.
		return enumValue
			.GetType()
			.GetMember(
				enumValue.ToString()
				).First()
			.GetCustomAttribute<DisplayAttribute>()!
			.Name!;
	}
}
