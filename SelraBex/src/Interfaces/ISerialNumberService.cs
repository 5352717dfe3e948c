namespace SelraBex.Interfaces;

/// <summary>
/// Provides methods for encoding, decoding, and validating device serial
/// numbers.
/// </summary>
public interface ISerialNumberService
{
	/// <summary>
	/// Decode serial number.
	/// </summary>
	/// <param name="data"></param>
	/// <returns></returns> <exception cref="InvalidOperationException"></exception>
	string DecodeSerialNumber(ReadOnlySpan<byte> data);

	/// <summary>
	/// Encode serial number
	/// </summary>
	/// <param name="serialNumber"></param>
	/// <returns></returns>
	byte[] EncodeSerialNumber(string serialNumber);

	/// <summary>
	/// Verifies the serial number.
	/// </summary>
	/// <param name="serialNumber"></param>
	/// <returns></returns>
	bool IsValidSerialNumber(string serialNumber);
}
