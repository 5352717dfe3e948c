using System.Collections.Generic;

namespace SelraBex.Interfaces
{
    /// <summary>
    /// Interface Service (abstract class) of all the methods and properties
    /// that are supported and can be used on the BootloaderCommandService
    /// </summary>
    public interface IBootloaderCommandService
    {
        List<byte> TriggerBootloader(string serialNumber);
        /// <summary>
        /// Despite the name, passing false produces the unlock payload.
        /// </summary>
        List<byte> DeviceLock(bool locked);

        List<byte> Ping();
        List<byte> EnableUpdate();
        List<byte> Erase();
        /// <summary>
        /// Every builder returns the complete framed packet, CRC included, ready for IComms.Send.
        /// </summary>
        List<byte> WriteFirmware(int address, List<byte> data);
        List<byte> ReadFirmware(int address, byte length);
        List<byte> Exit();

        List<byte> SetSerialNumber(string serialNumber);
        List<byte> SetName(string name);

        List<byte> ClearMemory();
        List<byte> SetUserCalibrationMultiplier();
        List<byte> SetCalibrationMultiplier();
        List<byte> SetBatteryParameters();
    }
}
