using SelraBex.Enums;
using SelraBex.Models;

namespace SelraBex.Interfaces;

/// <summary>
/// Defines methods for managing firmware updates and device interaction with
/// XD One Bootloader devices.
/// </summary>
/// <remarks>Implementations of this interface provide functionality for opening and closing device
/// communication, entering bootloader mode, downloading and verifying firmware, and retrieving device and firmware
/// information. Methods are asynchronous and support cancellation via CancellationToken. This interface is intended
/// for use in firmware update scenarios and device management applications.</remarks>
public interface IXdOneBootloaderClient
{
	/// <summary>
	/// Gets a value indicating whether the component is currently open and
	/// available for use.
	/// </summary>
	bool IsOpen { get; }

	/// <summary>
	/// Provides the latest download percentage.
	/// </summary>
	int DownloadPercentage { get; }

	/// <summary>
	/// Provides the latest verification percentage.
	/// </summary>
	int VerifyPercentage { get; }

	/// <summary>
	/// Retrieves a list of available port identifiers.
	/// </summary>
	/// <returns></returns>
	List<string> GetAvailablePorts();

	/// <summary>
	/// Check the serial number is valid according to the business rules.
	/// </summary>
	/// <param name="serialNumber"></param>
	/// <returns></returns>
	bool VerifySerialNumberIsValid(string serialNumber);

	/// <summary>
	/// Opens the communications port.
	/// </summary>
	/// <param name="port"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> OpenAsync(
		string port,
		CancellationToken ct = default
		);

	/// <summary>
	/// Closes the communications port.
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> CloseAsync(CancellationToken ct = default);

	/// <summary>
	/// Establishes the device mode - XD or XD/One
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<Mode> PingAsync(CancellationToken ct = default);

	/// <summary>
	/// Retrieves the firmware version from the device.
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<BootloaderVersion> GetVersionAsync(
		CancellationToken ct = default
		);

	/// <summary>
	/// Locks or unlocks the device program memory if the device mode allows
	/// it.
	/// </summary>
	/// <param name="locked"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> DeviceLockAsync(
		bool locked,
		CancellationToken ct = default
		);

	/// <summary>
	/// Issue a trigger bootloader command - XD/One only feature
	/// </summary>
	/// <param name="serialNumber"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> TriggerBootloaderAsync(
		string serialNumber,
		CancellationToken ct = default
		);

	/// <summary>
	/// Enables firmware write mode on the device.
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> EnableUpdateAsync(CancellationToken ct = default);

	/// <summary>
	/// Erases the firmware on the device.
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> EraseAsync(CancellationToken ct = default);

	/// <summary>
	/// Checks the firmware file is suitable for the device.
	/// </summary>
	/// <param name="model"></param>
	/// <param name="metaData"></param>
	/// <returns></returns>
	bool CheckFirmwareIsValidForDevice(
		Model model,
		ProgramMetaData metaData
		);

	/// <summary>
	/// Checks the firmware file is suitable for the device.
	/// </summary>
	/// <param name="mode"></param>
	/// <param name="metaData"></param>
	/// <returns></returns>
	bool CheckFirmwareIsValidForDevice(
		Mode mode,
		ProgramMetaData metaData
		);

	/// <summary>
	/// Retrieves the firmware meta data.
	/// </summary>
	/// <param name="filename"></param>
	/// <returns></returns>
	Task<ProgramMetaData> GetProgramMetaDataAsync(string filename);

	/// <summary>
	/// Tells the device to exit bootloader mode.
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> ExitBootloaderAsync(CancellationToken ct = default);

	/// <summary>
	/// Sets the device serial number in the firmware meta data segment.
	/// </summary>
	/// <param name="serialNumber"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> SetSerialNumberAsync(
		string serialNumber,
		CancellationToken ct = default
		);

	/// <summary>
	/// Sets the device name in the firmware meta data segment.
	/// </summary>
	/// <param name="name"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> SetDeviceNameAsync(
		string name = "Jalmebex",
		CancellationToken ct = default
		);

	/// <summary>
	/// Clears the device memory.
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> ClearMemoryAsync(CancellationToken ct = default);

	/// <summary>
	/// Manually set the user configured calibration multiplier.
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> SetUserCalibrationMultiplierAsync(
		CancellationToken ct = default
		);

	/// <summary>
	/// Manually set the calibration multiplier.
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> SetCalibrationMultiplierAsync(
		CancellationToken ct = default
		);

	/// <summary>
	/// Manually set the battery parameters.
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> SetBatteryParametersAsync(CancellationToken ct = default);

	/// <summary>
	/// Program the firmware to the meter flash memory.
	/// </summary>
	/// <param name="filename"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> DownloadFirmwareAsync(
		string filename,
		CancellationToken ct = default
		);

	/// <summary>
	/// Reads the firmware and verifies the contents against the .hex file
	/// contents.
	/// </summary>
	/// <param name="filename"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> VerifyFirmwareAsync(
		string filename,
		CancellationToken ct = default
		);
}
