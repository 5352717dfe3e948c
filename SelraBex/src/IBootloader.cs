using SelraBex.Enums;
using SelraBex.Models;

namespace SelraBex;

/// <summary>
/// Interface for the bootloader implementation: XD and XD/One.
/// </summary>
public interface IBootloader
{
	/// <summary>
	/// Percentage of packets downloaded to the device.
	/// </summary>
	int DownloadPercentage { get; }

	/// <summary>
	/// Percentage of packets verified.
	/// </summary>
	int VerificationPercentage { get; }

	/// <summary>
	/// A snapshot of the current boot loader state.
	/// </summary>
	BootloaderState State { get; }

	/// <summary>
	/// What the bootloader is doing? E.g: Preparing device for update...
	/// </summary>
	string Status { get; }

	/// <summary>
	/// Maximum number of retries for packet writes.
	/// </summary>
	int MaxRetries { get; set; }

	/// <summary>
	/// Write retry delay in milli-seconds.
	/// </summary>
	int RetryDelayMs { get; set; }

	/// <summary>
	/// Get the meta data for the firmware program such as device model,
	/// name, version etc.
	/// </summary>
	ProgramMetaData ProgramMetaData { get; }

	/// <summary>
	/// Gets a list of available communications ports.
	/// </summary>
	/// <returns></returns>
	List<string> GetAvailablePorts();

	/// <summary>
	/// Prepares the device for a firmware update.
	/// </summary>
	/// <param name="model"></param>
	/// <param name="firmwareFilePath"></param>
	/// <param name="serialNumber"></param>
	/// <param name="name"></param>
	/// <param name="port"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> PrepareForUpdateAsync(
		Model model,
		string firmwareFilePath,
		string serialNumber,
		string name,
		string port,
		CancellationToken ct = default
		);

	/// <summary>
	/// Update the meter firmware.
	/// </summary>
	/// <param name="model"></param>
	/// <param name="firmwareFilePath"></param>
	/// <param name="serialNumber"></param>
	/// <param name="name"></param>
	/// <param name="port"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> UpdateFirmwareAsync(
		Model model,
		string firmwareFilePath,
		string serialNumber,
		string name,
		string port,
		CancellationToken ct = default
		);

	/// <summary>
	/// Reset the bootloader state, this does not reset the instance for
	/// DownloadPercentage and VerificationPercentage.
	/// </summary>
	void ResetState();
}
