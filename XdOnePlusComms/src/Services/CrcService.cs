/*
 * Computes a 16-bit additive checksum for outgoing commands and checks the one at the end of
 * received packets. Generate sums every command byte and returns the low 16 bits, high byte first.
 * IsValid sums all bytes but the last two and compares in that same order, so a command followed
 * by its Generate result passes. Failures are logged and become an empty list or false rather than
 * an exception.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Interfaces;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Services
{
    /// <summary>
    /// Provides CRC generation and validation for XdOne communication commands and packets.
    /// </summary>
    public sealed class CrcService : ICrcService
    {
        internal const int MinimumCommandSize = 4;
        internal const int MinimumPacketSize = 6;
        private readonly ILogger<CrcService> _logger;

        public CrcService(ILogger<CrcService> logger) => _logger = logger;


        public List<byte> Generate(List<byte> command)
        {
            try
            {
                // Commands shorter than four bytes get an empty checksum rather than one computed
                // over too few bytes.
                if (command == null || command.Count < MinimumCommandSize)
                {
                    return new List<byte>();
                }
                uint sum = 0;
                foreach (var i in command)
                {
                    sum += i;
                }
                // Keeps only the low 16 bits of the sum on a little-endian machine; bytes 0x10,
                // 0x20, 0x30, 0x40 sum to 0xA0, giving 0x00A0.
                var checksumBytes = BitConverter.GetBytes(BitConverter.ToUInt16(BitConverter.GetBytes(sum), 0)).ToList();
                // Reversing puts the high byte first, so the example returns {0x00, 0xA0}.
                checksumBytes.Reverse();
                return checksumBytes;
            }
            catch (Exception ex)  
            {
                _logger.LogError(ex, "CrcService.Generate");
                return new List<byte>();
            }
        }

        public bool IsValid(byte[] command)
        {
            try
            {
                if (command == null || command.Length < MinimumPacketSize) 
                {
                    return false; 
                }
                // Only checks that the start byte appears somewhere in the array, not at which
                // position.
                if (!command.Contains((byte)Command.Start)) 
                {
                    return false; 
                }
                // The ushort wraps modulo 65536, matching the 16 bits Generate keeps.
                ushort sum = 0;
                for (int i = 0; i < command.Length - 2; i++)
                {
                    sum += command[i];
                }
                var sumBytes = BitConverter.GetBytes(sum);
                // The low byte must be last and the high byte second to last, the order Generate
                // produces.
                var isValid = sumBytes[0] == command[command.Length - 1] 
                              && sumBytes[1] == command[command.Length - 2];

                if (!isValid)
                {
                    _logger.LogWarning("Invalid Checksum");
                }
                return isValid;

            }
            catch (Exception ex)  
            { 
                _logger.LogError(ex, "XdOnePlusComms.IsValid"); 
                return false;
            }
        }
    }
}
