namespace SelraBex.Enums;

/// <summary>
/// Identifies the current bootloader mode.
/// </summary>
public enum Mode
{
	/// <summary>
	/// Error
	/// </summary>
	Error = 0,

	/// <summary>
	/// XD/One
	/// </summary>
	XdOne = 1,

	/// <summary>
	/// XD/One Plus
	/// </summary>
	XdOnePlus = 2,

	/// <summary>
	/// Bootloader mode
	/// </summary>
	Bootloader = 3
}
