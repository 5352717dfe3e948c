using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using SelraBex.Enums;
using SelraBex.Interfaces;
using SelraBex.Models;

namespace SelraBex.Services
{
    /// <summary>
    /// Bootloader Command service
    /// </summary>
    /// <param name="serialNumberService">SerialNumberService</param>
    /// <param name="logger">ILogger</param>
    public class BootloaderCommandService(ISerialNumberService serialNumberService, ILogger<BootloaderCommandService> logger) : IBootloaderCommandService
    {
        /// <summary>
        /// Start byte of a command
        /// </summary>
        internal const byte StartCommand = 0xAA;

        /// <summary>
        /// The minimum size of a command is 6 bytes: StartCommand, Size, Magic cookie, Command Code and 2 CRC bytes
        /// </summary>
        internal const int MinimumPacketSize = 6;

        /// <summary>
        /// The minimum size of a command to calculate a CRC on is 4 bytes: StartCommand, Size, Magic cookie and Command Code
        /// </summary>
        internal const int MinimumCommandSize = 4;

        /// <summary>
        /// Default Magic Cookie
        /// </summary>
        internal const int MagicCookie = 0;

        /// <summary>
        /// The minimum size of serial number is 7 with a 0x00 terminator at the end
        /// So it is stored with 8 bytes
        /// </summary>
        internal const int MinimumSerialNumberLength = 7;


        /// <summary>
        /// The maximum size of serial number is 10 with a 0x00 terminator at the end
        /// So it is stored with 11 bytes
        /// </summary>
        internal const int MaximumSerialNumberLength = 10;


        private readonly ILogger<BootloaderCommandService> _logger = logger;

        private readonly ISerialNumberService _serialNumberService = serialNumberService;

        /// <summary>
        /// Ctor to enable or disable the DeviceLock
        /// </summary>
        /// <param name="locked">bool</param>
        /// <returns>List of bytes</returns>
        public List<byte> DeviceLock(bool locked)
        {
            try
            {
                List<byte> data;

                // Locking sends the single byte 0x00; unlocking sends the two-byte payload 0x18
                // 0xF2. Both use the DeviceUnlock code.
                data = locked
                   ? [0x00]
                   : [0x18, 0xF2];

                return this.GenerateCommand(new BootloaderCommand(Command.DeviceUnlock, data));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(DeviceLock));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the serialnumber command
        /// </summary>
        /// <param name="serialNumber">string</param>
        /// <returns>List of bytes</returns>
        public List<byte> TriggerBootloader(string serialNumber)
        {
            try
            {
                // The length is checked on the plain string, 7 to 10 characters, before encoding;
                // SetSerialNumber does no such check.
                return string.IsNullOrEmpty(serialNumber)
                    ? throw new ArgumentNullException(nameof(serialNumber))
                    : serialNumber.Length < MinimumSerialNumberLength || serialNumber.Length > MaximumSerialNumberLength
                  ? throw new ArgumentOutOfRangeException(nameof(serialNumber), serialNumber, $"{nameof(serialNumber)} length should be between {MinimumSerialNumberLength} and {MaximumSerialNumberLength} characters long")
                  : this.GenerateCommand(new BootloaderCommand(Command.TriggerBootloader, this._serialNumberService.EncodeSerialNumber(serialNumber).ToList()));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(TriggerBootloader));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the EnableUpdate command
        /// </summary>
        /// <returns>List of bytes</returns>
        public List<byte> EnableUpdate()
        {
            try
            {
                // No payload, so the packet is the 6-byte minimum: AA 06 00 02 00 B2.
                return this.GenerateCommand(new BootloaderCommand(Command.EnableUpdate));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(EnableUpdate));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the Erase command
        /// </summary>
        /// <returns>List of bytes</returns>
        public List<byte> Erase()
        {
            try
            {
                return this.GenerateCommand(new BootloaderCommand(Command.Erase));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(Erase));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the Exit command
        /// </summary>
        /// <returns>List of bytes</returns>
        public List<byte> Exit()
        {
            try
            {
                return this.GenerateCommand(new BootloaderCommand(Command.Exit));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(Exit));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the Ping command
        /// </summary>
        /// <returns>List of bytes</returns>
        public List<byte> Ping()
        {
            try
            {
                return this.GenerateCommand(new BootloaderCommand(Command.Ping));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(Ping));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the readFirmware command
        /// </summary>
        /// <param name="address">int</param>
        /// <param name="length">byte</param>
        /// <returns>List of bytes</returns>
        public List<byte> ReadFirmware(int address, byte length)
        {
            try
            {
                // The address is sent as 4 bytes in the host's byte order (little-endian on usual
                // hardware), followed by the byte count to read. Magic cookie 1 marks a read.
                return address < 0
                    ? throw new ArgumentOutOfRangeException(nameof(address))
                    : this.GenerateCommand(new BootloaderCommand(Command.ReadFirmware)
                    {
                        Data = [.. BitConverter.GetBytes(address), length]
                    }, 1);
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(ReadFirmware));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the writeFirware command
        /// </summary>
        /// <param name="address">int</param>
        /// <param name="data">List of bytes</param>
        /// <returns>List of bytes</returns>
        public List<byte> WriteFirmware(int address, List<byte> data)
        {
            try
            {
                // Payload is address (4 bytes), count, data. The count is cast to a byte, so more
                // than 255 data bytes wraps; the packet size byte overflows before that, at more
                // than 244 data bytes. Magic cookie 2 marks a write.
                return data == null
                    ? throw new ArgumentNullException(nameof(data))
                    : address < 0
                    ? throw new ArgumentOutOfRangeException(nameof(address))
                    : this.GenerateCommand(new BootloaderCommand(Command.WriteFirmware)
                    {
                        Data = [.. BitConverter.GetBytes(address), (byte)data.Count, .. data]
                    }, 2);
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(WriteFirmware));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the set SerialNumber command
        /// </summary>
        /// <param name="serialNumber">string</param>
        /// <returns>List of bytes</returns>
        public List<byte> SetSerialNumber(string serialNumber)
        {
            try
            {
                // The string is passed straight to the encoder with no length check.
                return this.GenerateCommand(new BootloaderCommand(Command.SetSerialNumber, this._serialNumberService.EncodeSerialNumber(serialNumber).ToList()));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(SetSerialNumber));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the setName command
        /// </summary>
        /// <param name="name">string</param>
        /// <returns>List of bytes</returns>
        public List<byte> SetName(string name)
        {
            try
            {
                // An empty name encodes to no bytes, so the packet goes out with an empty payload
                // rather than 30 zero bytes.
                return this.GenerateCommand(new BootloaderCommand(Command.SetName, this.EncodeDeviceName(name)));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(SetName));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the ClearMemory command
        /// </summary>
        /// <returns>List of bytes</returns>
        public List<byte> ClearMemory()
        {
            try
            {
                return this.GenerateCommand(new BootloaderCommand(Command.ClearMemory, [0x00]));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(ClearMemory));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the SetUserCalibrationMultiplier command
        /// </summary>
        /// <returns>List of bytes</returns>
        public List<byte> SetUserCalibrationMultiplier()
        {
            try
            {
                // Sends fixed multipliers of 1.0 on all four channels; the byte layout comes from
                // XdOnePlusCalibrationMultiplier.GetData.
                return this.GenerateCommand(new BootloaderCommand(Command.SetUserCalibrationMultiplier, new XdOnePlusCalibrationMultiplier(1.0f, 1.0f, 1.0f, 1.0f).GetData().ToList()));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(SetUserCalibrationMultiplier));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the SetCalibrationMultiplier command
        /// </summary>
        /// <returns>List of bytes</returns>
        public List<byte> SetCalibrationMultiplier()
        {
            try
            {
                return this.GenerateCommand(new BootloaderCommand(Command.SetCalibrationMultiplier, new XdOnePlusCalibrationMultiplier(1.0f, 1.0f, 1.0f, 1.0f).GetData().ToList()));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(SetCalibrationMultiplier));
                throw;
            }
        }

        /// <summary>
        /// Ctor for the SetBatteryParameters command
        /// </summary>
        /// <returns>List of bytes</returns>
        public List<byte> SetBatteryParameters()
        {
            try
            {
                // Sends the default battery parameter set.
                return this.GenerateCommand(new BootloaderCommand(Command.SetBatteryParameters, new XdOnePlusBatteryParameters().GetData().ToList()));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(SetBatteryParameters));
                throw;
            }
        }

        /// <summary>
        /// Generates a command based on the commands and data that was supplied
        /// Data is stored in the object
        /// This method adds the command code and data together an overloads it with the Magic 
        /// Cookie data (zero by default) and the size of the command
        /// after which it calculates the CRC and appends it to the command and returns the list
        /// </summary>
        /// <param name="command">IBootloaderCommand</param>
        /// <param name="magicCookie">byte</param>
        /// <returns>List of byte</returns>
        internal List<byte> GenerateCommand(IBootloaderCommand command, byte magicCookie = MagicCookie)
        {
            try
            {
                // A null payload is treated as empty, so every packet has at least the 4 header
                // bytes.
                var data = command.Data == null
                         ? []
                         : command.Data.ToArray();

                // Packet layout is start 0xAA, total length including 2 CRC bytes, magic cookie,
                // command code, payload, then CRC.
                var values = new List<byte>()
                {
                    StartCommand,
                    Convert.ToByte(data.Length + MinimumPacketSize),
                    magicCookie,
                    (byte)command.Command
                };

                values.AddRange(data);
                values.AddRange(this.GenerateCrc(values));
                return values;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(GenerateCommand));
                // Failures return an empty list, not an exception; callers must check for zero
                // length before sending.
                return [];
            }
        }

        /// <summary>
        /// Calculates the crc for the supplied command
        /// </summary>
        /// <param name="command">List of bytes</param>
        /// <returns>List of byte</returns>
        internal List<byte> GenerateCrc(List<byte> command)
        {
            try
            {
                // Anything shorter than the 4-byte header gives no CRC bytes.
                if (command == null || command.Count < MinimumCommandSize)
                {
                    return [];
                }

                // This is a 16-bit sum of all bytes that wraps on overflow, not a polynomial CRC.
                // Example: AA 06 00 00 sums to 0x00B0.
                ushort value = 0;

                foreach (var c in command)
                {
                    value += c;
                }

                var crcByteArray = BitConverter.GetBytes(value).ToList();
                // GetBytes gives the host byte order (little-endian on usual hardware); reversing
                // puts the high byte first, so 0x00B0 is sent as 00 B0.
                crcByteArray.Reverse();

                return crcByteArray;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(GenerateCrc));
                return [];
            }
        }

        /// <summary>
        /// Encodes a devicename
        /// Turns a string into a list of bytes and fills the rest of the list with the length at 30 with zeroes
        /// </summary>
        /// <param name="name">string</param>
        /// <returns>List of bytes</returns>
        internal List<byte> EncodeDeviceName(string name)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    return [];
                }

                // Non-ASCII characters become '?'. Padding counts string length, which for ASCII
                // matches the byte count.
                var converted = new List<byte>(System.Text.Encoding.ASCII.GetBytes(name));

                // Pads to 30 bytes with zeros; names longer than 30 are sent in full with no
                // padding or cut.
                for (var i = name.Length; i < 30; i++)
                {
                    converted.Add(0x00);
                }

                return converted;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(EncodeDeviceName));
                return [];
            }
        }
    }
}
