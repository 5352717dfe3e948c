#nullable enable

using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics.Metrics;
using System.Runtime.Intrinsics.X86;
using System.Security.Cryptography;
using SelraBex.Enums;
using SelraBex.Interfaces;
using SelraBex.Models;
using SelraBex.Services;
using static System.Net.Mime.MediaTypeNames;

namespace SelraBex.Services
{
	/// <summary>
	/// Builds outgoing command frames and checks incoming ones. Most builders log failures and
	/// return an empty array. TriggerBootloader, ReadFirmware and WriteFirmware rethrow instead.
	/// </summary>
	public sealed class XdOneBootloaderProtocol : IXdOneBootloaderProtocol
	{
		internal const int MagicCookie = 0x00;
		/// <summary>
		/// Inclusive serial length limits, enforced only by TriggerBootloader.
		/// </summary>
		internal const int MinimumSerialNumberLength = 7;
		internal const int MaximumSerialNumberLength = 10;

		private readonly ILogger<XdOneBootloaderProtocol> _logger;
		private readonly ISerialNumberService _serialNumberService;

		public XdOneBootloaderProtocol(
			ISerialNumberService serialNumberService,
			ILogger<XdOneBootloaderProtocol> logger)
		{
			_logger = logger;
			_serialNumberService = serialNumberService;
		}
		
		public byte[] DeviceLock(bool locked)
		{
			try
			{
				// Lock and unlock send payloads of different lengths.
				return GeneratePacket(
					XdOneCommand.DeviceUnlock,
					locked ? [0x00] : [0x18, 0xF2]);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(DeviceLock));
				return [];
			}
		}

		/// <summary>
		/// Send device restart command to bootloader protocol
		/// </summary>
		/// <param name="serialNumber">The device serial number</param>
		/// <returns>Bootloader start output</returns>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="FormatException"></exception>
		public byte[] TriggerBootloader(string serialNumber)
		{
			try
			{
				// An empty string is reported as ArgumentNullException, the same as null.
				if (string.IsNullOrEmpty(serialNumber))
				{
					throw new ArgumentNullException(nameof(serialNumber));
				}

				// Validate serial length before encoding so failures occur locally.
				int serialLength = serialNumber.Length;
				if (serialLength < MinimumSerialNumberLength ||
					serialLength > MaximumSerialNumberLength)
				{
					throw new ArgumentOutOfRangeException(
						nameof(serialNumber),
						serialNumber,
						$"{nameof(serialNumber)} length should be between {MinimumSerialNumberLength} and {MaximumSerialNumberLength} characters long");
				}

				// Assemble the restart command with the encoded serial number bytes
				return GeneratePacket(
					XdOneCommand.TriggerBootloader,
					_serialNumberService.EncodeSerialNumber(serialNumber).AsSpan());
			}
			catch (Exception exc)
			{
				// Errors are rethrown after logging so callers see validation failures rather than
				// an empty packet.
				_logger.LogError(exc, nameof(TriggerBootloader));
				throw;
			}
		}

		/// <summary>
		/// Enable device firmware update
		/// </summary>
		/// <returns>Update command packet</returns>
		public byte[] EnableUpdate()
		{
			try
			{
				return GeneratePacket(XdOneCommand.EnableUpdate, []);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(EnableUpdate));
				return [];
			}
		}

		/// <summary>
		/// Erase device firmware
		/// </summary>
		/// <returns>Erase command packet</returns>
		public byte[] Erase()
		{
			try
			{
				return GeneratePacket(XdOneCommand.Erase, []);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(Erase));
				return [];
			}
		}

		/// <summary>
		/// Exit firmware update session
		/// </summary>
		/// <returns>Exit command packet</returns>
		public byte[] Exit()
		{
			try
			{
				return GeneratePacket(XdOneCommand.Exit, []);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(Exit));
				return [];
			}
		}

		/// <summary>
		/// Test device communication
		/// </summary>
		/// <returns>Device packet response</returns>
		public byte[] Ping()
		{
			try
			{
				return GeneratePacket(XdOneCommand.Ping, []);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(Ping));
				return [];
			}
		}

		public byte[] GetVersion()
		{
			try
			{
				return GeneratePacket(XdOneCommand.GetVersion, []);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(GetVersion));
				return [];
			}
		}
		
		/// <summary>
		/// Read firmware from the device
		/// </summary>
		/// <param name="address">Address from which to start reading</param>
		/// <param name="length">Length of the read operation</param>
		/// <returns>Firmware read command packet</returns>
		public byte[] ReadFirmware(int address, byte length)
		{
			try
			{
				if (address < 0){
					throw new ArgumentOutOfRangeException(nameof(address));
				}

				// On a little-endian host, address 0x00012345 becomes 45 23 01 00.
				var data = new List<byte>(BitConverter.GetBytes(address));
				data.Add(length);
				
				// The payload is 5 bytes: four address bytes, then the read length.
				return GeneratePacket(
					XdOneCommand.ReadFirmware,
					[.. data],
					1);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(ReadFirmware));
				throw;
			}
		}

		/// <summary>
		/// Write firmware to device
		/// </summary>
		/// <param name="address">Address from which to start writing</param>
		/// <param name="data">Firmware data</param>
		/// <returns>Firmware write command packet</returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		public byte[] WriteFirmware(int address, byte[] data)
		{
			try
			{
				ArgumentNullException.ThrowIfNull(data, nameof(data));
				ArgumentOutOfRangeException.ThrowIfNegative(address, nameof(address));

				// The address bytes follow host byte order, the same as in ReadFirmware.
				var packet = BitConverter.GetBytes(address).ToList();
				// The length goes out as one byte, so only the low 8 bits of data.Length are
				// carried.
				packet.Add((byte)data.Length);
				packet.AddRange(data);

				return GeneratePacket(
					XdOneCommand.WriteFirmware,
					[.. packet],
					2);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(WriteFirmware));
				throw;
			}
		}

		/// <summary>
		/// Set device serial number
		/// </summary>
		/// <param name="serialNumber">Serial number</param>
		/// <returns>Set serial number command packet</returns>
		public byte[] SetSerialNumber(string serialNumber)
		{
			try
			{
				// No length check is made here; an encoding failure is logged and yields an empty
				// array.
				return GeneratePacket(
					XdOneCommand.SetSerialNumber,
					_serialNumberService.EncodeSerialNumber(serialNumber).AsSpan());
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(SetSerialNumber));
				return [];
			}
		}

		/// <summary>
		/// Reset device name
		/// </summary>
		/// <param name="name">The instrument name</param>
		public byte[] SetName(string name)
		{
			try
			{
				// Whitespace-only names are also replaced by the default.
				if (string.IsNullOrEmpty(name) ||
					string.IsNullOrWhiteSpace(name))
				{
					name = "Jalmebex";
				}

				// Clamp to fixed 30-byte field
				const int maxNameLength = 30;
				if (name.Length > maxNameLength)
				{
					// Longer names are cut to their first 30 characters.
					name = name.Substring(0, maxNameLength);
				}

				// The block is always 30 bytes; bytes past the name's end are not written by this
				// method.
				Span<byte> nameBlock = stackalloc byte[maxNameLength];
				if (!string.IsNullOrEmpty(name))
				{
					if (name.Length > nameBlock.Length)
						throw new ArgumentOutOfRangeException(nameof(name), "Device name must be 30 characters or fewer.");

					// Encoding.ASCII turns non-ASCII characters into '?', one byte per character.
					System.Text.Encoding.ASCII.GetBytes(name.AsSpan(), nameBlock);
				}

				return GeneratePacket(
					XdOneCommand.SetName,
					nameBlock);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(SetName));
				return [];
			}
		}

		/// <summary>
		/// Clear device memory
		/// </summary>
		public byte[] ClearMemory()
		{
			try
			{
				return GeneratePacket(
					XdOneCommand.ClearMemory,
					[0]);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(ClearMemory));
				return [];
			}
		}

		/// <summary>
		/// Always sends the default multipliers (all 1.0), 16 bytes.
		/// </summary>
		public byte[] SetUserCalibrationMultiplier()
		{
			try
			{
				var calibrationMultiplier = new XdOnePlusCalibrationMultiplier();
				var data = calibrationMultiplier.GetData();

				return GeneratePacket(
					XdOneCommand.SetUserCalibrationMultiplier,
					data);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(SetUserCalibrationMultiplier));
				return [];
			}
		}

		/// <summary>
		/// Same default 16-byte data as the user variant, under a different command.
		/// </summary>
		public byte[] SetCalibrationMultiplier()
		{
			try
			{
				var calibrationMultiplier = new XdOnePlusCalibrationMultiplier();
				var data = calibrationMultiplier.GetData();

				return GeneratePacket(
					XdOneCommand.SetCalibrationMultiplier,
					data);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(SetCalibrationMultiplier));
				return [];
			}
		}

		/// <summary>
		/// Always sends the default battery values, 22 bytes.
		/// </summary>
		public byte[] SetBatteryParameters()
		{
			try
			{
				var batteryParameters = new XdOnePlusBatteryParameters();
				var data = batteryParameters.GetData();

				return GeneratePacket(
					XdOneCommand.SetBatteryParameters,
					data);
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(SetBatteryParameters));
				return [];
			}
		}

		/// <summary>
		/// Validate packet according to
		/// protocol specification
		/// </summary>
		/// <param name="packet">Packet to check</param>
		/// <param name="error">Validation error, if validation fails</param>
		/// <returns>True if validation passes, otherwise false</returns>
		public bool TryValidatePacket(ReadOnlySpan<byte> packet, out string? error)
		{
			// Check length
			if (packet.Length < IXdOneBootloaderProtocol.MinimumPacketLength)
			{
				// Length is checked first so the header and length-byte indexes below stay in
				// range.
				error = "Packet too short.";
				return false;
			}
			// Check header
			if (packet[IXdOneBootloaderProtocol.HeaderPosition] != IXdOneBootloaderProtocol.Header)
			{
				error = "Invalid header.";
				return false;
			}
			// Check that the length byte matches the actual packet length for frame integrity validation
			if (packet[IXdOneBootloaderProtocol.LengthPosition] != packet.Length)
			{
				// This byte counts the whole frame, checksum included; frames longer than 255
				// bytes can never match it.
				error = "Packet length mismatch.";
				return false;
			}
			// Check checksum
			if (!ValidateChecksum(packet))
			{
				error = "Checksum error";
				return false;
			}

			error = null;
			return true;
		}

		/// <summary>
		/// Extract packet payload using appropriate offsets
		/// </summary>
		/// <param name="packet">Packet from which to extract data</param>
		/// <returns>Packet payload</returns>
		public ReadOnlyMemory<byte> GetPayload(ReadOnlyMemory<byte> packet)
		{
			// Payload starts at the payload position and ends before the checksum bytes
			return packet[IXdOneBootloaderProtocol.PayloadPosition..^IXdOneBootloaderProtocol.ChecksumLength];
		}

		/// <summary>
		/// Generate protocol packet
		/// </summary>
		/// <param name="command">Command</param>
		/// <param name="payload">Arguments</param>
		/// <returns>Bootloader packet</returns>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		internal byte[] GeneratePacket(
			XdOneCommand command,
			ReadOnlySpan<byte> payload,
			byte magicCookie = MagicCookie)
		{
			try
			{
				int totalLength = IXdOneBootloaderProtocol.MinimumPacketLength + payload.Length;
				// This exception is caught below, so an oversize payload yields an empty array,
				// not a throw.
				if (totalLength > IXdOneBootloaderProtocol.MaximumPacketLength)
				{
					throw new ArgumentOutOfRangeException(
						nameof(command), $"Packet length {totalLength} exceeds {IXdOneBootloaderProtocol.MaximumPacketLength}.");
				}

				// Build packet: [header][length][magicCookie][command][payload...][checksum hi][checksum lo]
				var packet = new byte[totalLength];
				packet[IXdOneBootloaderProtocol.HeaderPosition] = IXdOneBootloaderProtocol.Header;
				// Totals above 255 throw OverflowException, which is also caught and yields an
				// empty array.
				packet[IXdOneBootloaderProtocol.LengthPosition] = checked((byte)totalLength);
				packet[IXdOneBootloaderProtocol.MagicCookiePosition] = magicCookie;
				packet[IXdOneBootloaderProtocol.CommandPosition] = (byte)command;
				payload.CopyTo(packet.AsSpan(IXdOneBootloaderProtocol.PayloadPosition));

				// The checksum covers the header through the last payload byte.
				var checksum = GenerateChecksum(packet.AsSpan(0, totalLength - IXdOneBootloaderProtocol.ChecksumLength));
				// High byte first: a sum of 0x0120 is stored as 0x01, 0x20.
				packet[^2] = checksum[0];
				packet[^1] = checksum[1];

				return packet;
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(GeneratePacket));
				return [];
			}
		}

		/// <summary>
		/// Generate packet checksum from command
		/// </summary>
		/// <param name="command">Bootloader packet</param>
		/// <returns>Packet checksum</returns>
		internal byte[] GenerateChecksum(ReadOnlySpan<byte> command)
		{
			try
			{
				// Input too short to be a frame without its checksum gets an empty result.
				if (command.Length < IXdOneBootloaderProtocol.MinimumPacketLength - IXdOneBootloaderProtocol.ChecksumLength)
				{
					return [];
				}
				
				var checksum = CalculateChecksum(command);
				return [(byte)(checksum >> 8), (byte)checksum];
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(GenerateChecksum));
				return [];
			}
		}

		/// <summary>
		/// Validates packet checksum
		/// </summary>
		/// <param name="command">Packet to compute the checksum for</param>
		/// <returns>Validation result</returns>
		internal bool ValidateChecksum(ReadOnlySpan<byte> command)
		{
			try
			{
				// The header is rechecked so this method can be used without TryValidatePacket.
				if (command.Length < IXdOneBootloaderProtocol.MinimumPacketLength ||
						command[IXdOneBootloaderProtocol.HeaderPosition]
						!= IXdOneBootloaderProtocol.Header)
				{
					return false;
				}

				// Compare last two bytes against calculated checksum
				var checksum = CalculateChecksum(command[..^IXdOneBootloaderProtocol.ChecksumLength]);
				// Same byte order as GenerateChecksum: high byte, then low byte.
				return command[^2] == (byte)(checksum >> 8)
							&& command[^1] == (byte)checksum;
			}
			catch (Exception exc)
			{
				_logger.LogError(exc, nameof(ValidateChecksum));
				return false;
			}
		}

		/// <summary>
		/// Bytes 0x10, 0x20, 0xF0 sum to 0x0120.
		/// </summary>
		private static ushort CalculateChecksum(ReadOnlySpan<byte> data)
		{
			// Simple additive checksum across all given bytes
			ushort crc = 0;
			foreach (byte b in data)
			{
				// ushort addition wraps at 65536, so long frames keep only the low 16 bits of the
				// sum.
				crc += b;
			}
			return crc;
		}
	}
}
