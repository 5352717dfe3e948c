/*
 * Status names the two acknowledgement outcomes, and Command holds the codes that the command
 * service casts to a byte and places in each packet.
 */
namespace SelraBex.Enums
{
    /// <summary>
    /// Status enum, ACK or NACK
    /// </summary>
    internal enum Status
    {
        /// <summary>
        /// There are no explicit values, so Nack is 0 and Ack is 1.
        /// </summary>
        Nack,
        Ack
    }

    public enum Command
    {
        Ping = 0x00,
        EnableUpdate = 0x02,
        Erase = 0x03,
        WriteFirmware = 0x04,
        ReadFirmware = 0x05,
        Exit = 0x06,
        DeviceUnlock = 0x30,
        TriggerBootloader = 0xF0,
        SetSerialNumber = 0x31,
        SetName = 0x20,
        ClearMemory = 0x16,
        SetUserCalibrationMultiplier = 0x2E,
        SetCalibrationMultiplier = 0x3B,
        SetBatteryParameters = 0x36
    }
}
