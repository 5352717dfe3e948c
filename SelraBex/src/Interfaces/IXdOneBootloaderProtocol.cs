namespace SelraBex.Interfaces;

/// <summary>
/// Defines methods that can create fully formed XD/One bootloader packets.
/// </summary>
public interface IXdOneBootloaderProtocol
{
	/// <summary>
	/// The header is the first byte in the packet.
	/// </summary>
	static byte Header => 0xAA; // 170

	/// <summary>
	/// The acknowledge character is the first byte in a response from the
	/// device.
	/// </summary>
	static byte Ack => 0x01;

	/// <summary>
	/// The not acknowledge character is the first byte in a response from
	/// the device.
	/// </summary>
	static byte Nack => 0x00;

	/// <summary>
	/// This XD/One bootloader packet structure defines how the packets are
	/// created.
	/// </summary>
	static int MinimumPacketLength => 6; // 1 + 1 + 1 + 1 + 2 (no payload)

	/// <summary>
	/// This XD/One bootloader packet structure defines how the packets are
	/// created.
	/// </summary>
	static int MaximumPacketLength => 255;

	/// <summary>
	/// The zero indexed position of the header in the packet.
	/// </summary>
	static int HeaderPosition => 0;

	/// <summary>
	/// The zero indexed position of the length in the packet.
	/// </summary>
	static int LengthPosition => 1;

	/// <summary>
	/// The zero indexed position of the magic cookie in the packet.
	/// </summary>
	static int MagicCookiePosition => 2;

	/// <summary>
	/// The zero indexed position of the command in the packet.
	/// </summary>
	static int CommandPosition => 3;

	/// <summary>
	/// The zero indexed position of the payload in the packet.
	/// </summary>
	static int PayloadPosition => 4;

	/// <summary>
	/// The length of the checksum in the packet.
	/// </summary>
	static int ChecksumLength => 2;

	/// <summary>
	/// Device Trigger Bootloader
	/// </summary>
	/// <param name="serialNumber"></param>
	/// <returns></returns>
	byte[] TriggerBootloader(string serialNumber);

	/// <summary>
	/// Lock or unlock the device
	/// </summary>
	/// <param name="locked">true if you want to lock the device; false otherwise</param>
	/// <returns></returns>
	byte[] DeviceLock(bool locked);

	/// <summary>
	/// Get bootloader version
	/// </summary>
	/// <returns></returns>
	byte[] GetVersion();

	/// <summary>
	/// Query the device
	/// </summary>
	/// <returns></returns>
	byte[] Ping();

	/// <summary>
	/// Enable firmware upgrades
	/// </summary>
	/// <returns></returns>
	byte[] EnableUpdate();

	/// <summary>
	/// Erase firmware
	/// </summary>
	/// <returns></returns>
	byte[] Erase();

	/// <summary>
	/// Write firmware
	/// </summary>
	/// <param name="address"></param>
	/// <param name="data"></param>
	/// <returns></returns>
	byte[] WriteFirmware(int address, byte[] data);

	/// <summary>
	/// Read firmware
	/// </summary>
	/// <param name="address"></param>
	/// <param name="length"></param>
	/// <returns></returns>
	byte[] ReadFirmware(int address, byte length);

	/// <summary>
	/// Exit firmware mode
	/// </summary>
	/// <returns></returns>
	byte[] Exit();

	/// <summary>
	/// Write the serial number to memory
	/// </summary>
	/// <param name="serialNumber"></param>
	/// <returns></returns>
	byte[] SetSerialNumber(string serialNumber);

	/// <summary>
	/// Set the Bluetooth name
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	byte[] SetName(string name);

	/// <summary>
	/// Clear memory
	/// </summary>
	/// <returns></returns>
	byte[] ClearMemory();

	/// <summary>
	/// Manually set user calibration multiply
	/// </summary>
	/// <returns></returns>
	byte[] SetUserCalibrationMultiplier();

	/// <summary>
	/// Set the calibration multiplier.
	/// </summary>
	/// <returns></returns>
	byte[] SetCalibrationMultiplier();

	/// <summary>
	/// Manually set the battery parameters - not recommended or should
	/// only be performed in the factory.
	/// </summary>
	/// <returns></returns>
	byte[] SetBatteryParameters();

	/// <summary>
	/// Verify the packet is valid
	/// </summary>
	/// <param name="packet"></param>
	/// <param name="error"></param>
	/// <returns></returns>
	bool TryValidatePacket(
		ReadOnlySpan<byte> packet,
		out string error
		);

	/// <summary>
	/// Extract the payload component from the packet.
	/// </summary>
	/// <param name="packet"></param>
	/// <returns></returns>
	ReadOnlyMemory<byte> GetPayload(ReadOnlyMemory<byte> packet);
}
