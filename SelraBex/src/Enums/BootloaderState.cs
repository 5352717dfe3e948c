namespace SelraBex.Enums;

/// <summary>
/// This is the XD and XD/One bootloader state, it describes a single
/// instance in time.
/// </summary>
public enum BootloaderState
{
	/// <summary>
	/// Bootloader not performing an operation or is in an unknown state
	/// </summary>
	Idle,

	/// <summary>
	/// Devices is in the process of being prepared for an firmware update.
	/// </summary>
	Preparing,

	/// <summary>
	/// Device is now in bootloader mode.
	/// </summary>
	BootloaderMode,

	/// <summary>
	/// Awaiting user action - pressing a button on the meter most likely
	/// </summary>
	AwaitingUserAction,

	/// <summary>
	/// Writing firmware to the device.
	/// </summary>
	UpdateInProgress,

	/// <summary>
	/// Writing firmware has completed.
	/// </summary>
	DownloadComplete,

	/// <summary>
	/// Writing device configuration such as name and serial number.
	/// </summary>
	PostProcessing,

	/// <summary>
	/// Bootloader has finished writting the firmware to the device.
	/// </summary>
	Complete,

	/// <summary>
	/// An error occurred.
	/// </summary>
	Error
}
