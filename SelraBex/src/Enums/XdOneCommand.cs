namespace SelraBex.Enums;

/// <summary>
/// XD and XD/One bootloader device commands.
/// </summary>
public enum XdOneCommand : byte
{
	/// <summary>
	/// Query the connected device.
	/// </summary>
	Ping = 0,

	/// <summary>
	/// Get the device version information.
	/// </summary>
	GetVersion = 1,

	/// <summary>
	/// Request bootloader writes enabled.
	/// </summary>
	EnableUpdate = 2,

	/// <summary>
	/// Erase the firmware.
	/// </summary>
	Erase = 3,

	/// <summary>
	/// Write the firmware.
	/// </summary>
	WriteFirmware = 4,

	/// <summary>
	/// Read the firmware.
	/// </summary>
	ReadFirmware = 5,

	/// <summary>
	/// Exit the bootloader writing mode.
	/// </summary>
	Exit = 6,

	/// <summary>
	/// Device lock or unlock operation - XD/One only.
	/// </summary>
	DeviceUnlock = 0x30,

	/// <summary>
	/// Trigger the bootloader if the serial number matches the device.
	/// Only valid on the XD/One at boot time.
	/// </summary>
	TriggerBootloader = 0xF0,

	/// <summary>
	/// Set the serial number for the firmware program.
	/// </summary>
	SetSerialNumber = 0x31,

	/// <summary>
	/// Set the Bluetooth name - Factory only.
	/// </summary>
	SetName = 0x20,

	/// <summary>
	/// Clear memory - Factory only.
	/// </summary>
	ClearMemory = 0x16,

	/// <summary>
	/// Set user calibration multiplier - Factory only.
	/// </summary>
	SetUserCalibrationMultiplier = 0x2E,

	/// <summary>
	/// Set calibration multiplier - Factory only.
	/// </summary>
	SetCalibrationMultiplier = 0x3B,

	/// <summary>
	/// Set the battery parameters, these are factory set and you should
	/// never have to call this method (refert to the manual).
	/// </summary>
	SetBatteryParameters = 0x36,
}
