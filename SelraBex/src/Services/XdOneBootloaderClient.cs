/*
 * Runs a command-and-reply exchange with a device over a serial transport. Each command packet
 * comes from the protocol object and is written through the transport; the reply is then framed,
 * validated and cut down to its payload. Most commands treat a single ACK byte as success, while
 * PingAsync classifies the device by the length of its reply. Firmware is written record by record
 * from the file service and later read back for comparison, with percentage properties updated as
 * each record completes. Send and read failures are logged and turned into an empty payload, so
 * most callers get false or Mode.Error instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SelraBex.Enums;
using SelraBex.Extensions;
using SelraBex.Interfaces;
using SelraBex.Models;

namespace SelraBex.Services;

/// <summary>
/// Every dependency is required: each field initializer below throws ArgumentNullException at
/// construction if its argument is null.
/// </summary>
public sealed class XdOneBootloaderClient(ITransportService transport, IXdOneBootloaderProtocol xdOneBootloaderProtocol, ISerialNumberService serialNumberService, ITdfuFileService tdfuFileService, ILogger<XdOneBootloaderClient> logger) : IXdOneBootloaderClient
{
    private readonly ITransportService _transport = transport ?? throw new ArgumentNullException(nameof(transport));

    private readonly IXdOneBootloaderProtocol _xdOneBootloaderProtocol = xdOneBootloaderProtocol ?? throw new ArgumentNullException(nameof(xdOneBootloaderProtocol));

    private readonly ISerialNumberService _serialNumberService = serialNumberService ?? throw new ArgumentNullException(nameof(serialNumberService));

    private readonly ITdfuFileService _tdfuFileService = tdfuFileService ?? throw new ArgumentNullException(nameof(tdfuFileService));

    private readonly ILogger<XdOneBootloaderClient> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <summary>
    /// Reply timeout used by SendPacketAsync when no timeout is passed. Erase uses 5 s, battery
    /// parameters 2 s and clear memory 1 s instead.
    /// </summary>
    private readonly TimeSpan DefaultResponseTimeout = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Ranges from 0 to 100. It is updated after each acknowledged record and reset at the start of
    /// every download.
    /// </summary>
    public int DownloadPercentage { get; private set; } = 0;

    public int VerifyPercentage { get; private set; } = 0;

    public bool IsOpen => _transport.IsOpen;

    public List<string> GetAvailablePorts()
    {
        return _transport.GetAvailablePorts();
    }

    public bool VerifySerialNumberIsValid(string serialNumber)
    {
        return _serialNumberService.IsValidSerialNumber(serialNumber);
    }

    /// <summary>
    /// The method is not async, so the catch only covers exceptions thrown before the transport
    /// returns its task. A fault stored in the returned task reaches the awaiting caller.
    /// </summary>
    public Task<bool> OpenAsync(string port, CancellationToken ct = default)
    {
        try
        {
            return _transport.OpenAsync(port, ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(OpenAsync));
            return Task.FromResult(false);
        }
    }

    public Task<bool> CloseAsync(CancellationToken ct = default)
    {
        try
        {
            return _transport.CloseAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(CloseAsync));
            return Task.FromResult(false);
        }
    }

    public async Task<Mode> PingAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("Pinging device...");
        ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.Ping(), ct);

        // The three ASCII bytes 'B', 'L', 'D' mark the bootloader.
        if (response.Length == 3 && response.Span[0] == (byte)'B' && response.Span[1] == (byte)'L' && response.Span[2] == (byte)'D')
        {
            return Mode.Bootloader;
        }

        // Application modes are told apart only by payload length: 10 bytes for XdOne and 12 for
        // XdOnePlus. Any other length, including the empty payload from a failed or timed-out
        // read, gives Mode.Error.
        if (response.Length == 10)
        {
            return Mode.XdOne;
        }

        if (response.Length == 12)
        {
            return Mode.XdOnePlus;
        }

        return Mode.Error;
    }

    public async Task<BootloaderVersion> GetVersionAsync(CancellationToken ct = default)
    {
        ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.GetVersion(), ct);

        // A failed read yields an empty payload, so this throws instead of returning a zeroed
        // version.
        if (response.Length < 4)
        {
            throw new System.IO.InvalidDataException("Invalid version response length.");
        }

        // The first four payload bytes fill the version fields in order; any further bytes are
        // ignored.
        return new BootloaderVersion(response.Span[0], response.Span[1], response.Span[2], response.Span[3]);
    }

    public async Task<bool> DeviceLockAsync(bool locked, CancellationToken ct = default)
    {
        _logger.LogInformation(locked ? "Locking device..." : "Unlocking device...");
        ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.DeviceLock(locked), ct);

        // The success test is reversed for locking: a lock succeeds on a single NACK byte, while
        // an unlock needs a single ACK byte.
        if (locked)
        {
            return response.Length == 1 && GetNack(response.Span[0]);
        }

        return response.Length == 1 && GetAck(response.Span[0]);
    }

    public async Task<bool> TriggerBootloaderAsync(string serialNumber, CancellationToken ct = default)
    {
        _logger.LogInformation("Triggering bootloader mode...");
        if (!_serialNumberService.IsValidSerialNumber(serialNumber))
        {
            throw new ArgumentException("Invalid serial number format.", nameof(serialNumber));
        }

        // No reply is read. A failed write is only logged inside SendPacketNoResponseAsync, so
        // this method returns true even then.
        await SendPacketNoResponseAsync(_xdOneBootloaderProtocol.TriggerBootloader(serialNumber), ct);

        // Fixed one-second pause before returning. If ct is cancelled during it, the delay throws
        // to the caller.
        await Task.Delay(1000, ct);

        return true;
    }

    public bool CheckFirmwareIsValidForDevice(Model model, ProgramMetaData metaData)
    {
        // Null metadata never matches. Otherwise the model's transmitter code must equal the
        // file's ProductTx.
        return metaData != null && model.GetTxCode() == metaData.ProductTx;
    }

    public bool CheckFirmwareIsValidForDevice(Mode mode, ProgramMetaData metaData)
    {
        // Only the two application modes map to a model; Bootloader, Error and any other mode
        // return false.
        return mode switch
        {
            Mode.XdOne => CheckFirmwareIsValidForDevice(Model.XdOne, metaData),
            Mode.XdOnePlus => CheckFirmwareIsValidForDevice(Model.XdOnePlus, metaData),
            _ => false
        };
    }

    public async Task<bool> EnableUpdateAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("Enabling update mode...");
        var response = await SendPacketAsync(_xdOneBootloaderProtocol.EnableUpdate(), ct);
        return response.Length == 1 && GetAck(response.Span[0]);
    }

    public async Task<bool> EraseAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("Erasing firmware...");

        // Erasing gets 5 s to reply instead of the 500 ms default.
        var response = await SendPacketAsync(_xdOneBootloaderProtocol.Erase(), ct, TimeSpan.FromSeconds(5));
        return response.Length == 1 && GetAck(response.Span[0]);
    }

    public async Task<ProgramMetaData> GetProgramMetaDataAsync(string filename)
    {
        return await _tdfuFileService.GetMetaDataAsync(filename);
    }

    public async Task<bool> ExitBootloaderAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("Exiting bootloader mode...");

        await SendPacketNoResponseAsync(_xdOneBootloaderProtocol.Exit(), ct);

        await Task.Delay(1000, ct);

        return true;
    }

    public async Task<bool> SetSerialNumberAsync(string serialNumber, CancellationToken ct = default)
    {
        if (!_serialNumberService.IsValidSerialNumber(serialNumber))
        {
            throw new ArgumentException("Invalid serial number format.", nameof(serialNumber));
        }

        _logger.LogInformation("Setting serial number...");

        ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.SetSerialNumber(serialNumber), ct);

        return response.Length == 1 && GetAck(response.Span[0]);
    }

    /// <summary>
    /// Sent when the caller gives no name.
    /// </summary>
    public async Task<bool> SetDeviceNameAsync(string name = "Jalmebex", CancellationToken ct = default)
    {
        _logger.LogInformation("Setting device name...");

        ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.SetName(name), ct);
        return response.Length == 1 && GetAck(response.Span[0]);
    }

    public async Task<bool> ClearMemoryAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("Clearing device data...");

        ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.ClearMemory(), ct, TimeSpan.FromSeconds(1));
        return response.Length == 1 && GetAck(response.Span[0]);
    }

    public async Task<bool> SetUserCalibrationMultiplierAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("Setting user calibration multiplier...");

        ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.SetUserCalibrationMultiplier(), ct);

        return response.Length == 1 && GetAck(response.Span[0]);
    }

    public async Task<bool> SetCalibrationMultiplierAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("Setting calibration multiplier...");

        ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.SetCalibrationMultiplier(), ct);

        return response.Length == 1 && GetAck(response.Span[0]);
    }

    public async Task<bool> SetBatteryParametersAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("Setting battery parameters...");

        ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.SetBatteryParameters(), ct, TimeSpan.FromSeconds(2));
        return response.Length == 1 && GetAck(response.Span[0]);
    }

    public async Task<bool> DownloadFirmwareAsync(string filename, CancellationToken ct = default)
    {
        // Both counters are cleared, so a verify percentage from an earlier run does not linger
        // beside a new download.
        DownloadPercentage = 0;
        VerifyPercentage = 0;

        List<HexRecord> hexRecords = await _tdfuFileService.GetHexRecordsAsync(filename);

        // A null or empty record list returns false before anything is sent to the device.
        if (hexRecords == null || hexRecords.Count == 0)
        {
            return false;
        }

        _logger.LogInformation("Downloading firmware...");

        DownloadPercentage = 0;
        double progress = 0;

        foreach (HexRecord hexRecord in hexRecords)
        {
            ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.WriteFirmware(hexRecord.Address, hexRecord.Data), ct);
            // Stops at the first record that is not answered by a single ACK. Later records are
            // not written, and DownloadPercentage keeps its last value.
            if (response.Length != 1 || !GetAck(response.Span[0]))
            {
                return false;
            }

            progress++;
            // Progress is a double so the division is not integer division. With 3 records:
            // 1/3*100 = 33.3 gives 33, then 66, then 100.
            DownloadPercentage = (int)(progress / hexRecords.Count * 100);
        }

        return true;
    }

    public async Task<bool> VerifyFirmwareAsync(string filename, CancellationToken ct = default)
    {
        // Unlike the download, the whole run is wrapped, so an exception from the file service
        // also yields false.
        try
        {
            List<HexRecord> hexRecords = await _tdfuFileService.GetHexRecordsAsync(filename);

            if (hexRecords == null || hexRecords.Count == 0)
            {
                return false;
            }

            _logger.LogInformation("Verifying firmware...");

            VerifyPercentage = 0;
            double progress = 0;

            foreach (HexRecord hexRecord in hexRecords)
            {
                // Asks the device for as many bytes as the record holds, at the record's address.
                ReadOnlyMemory<byte> response = await SendPacketAsync(_xdOneBootloaderProtocol.ReadFirmware(hexRecord.Address, (byte)hexRecord.Length), ct);

                // The file service compares the payload with the record. An empty payload from a
                // failed read is passed in the same way.
                if (!_tdfuFileService.VerifyHexRecord(response, hexRecord))
                {
                    return false;
                }

                progress++;
                VerifyPercentage = (int)(progress / hexRecords.Count * 100);
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(VerifyFirmwareAsync));
            return false;
        }
    }

    /// <summary>
    /// Writes a packet and returns the reply payload, or an empty payload on any failure. The
    /// length check sits outside the try, so a too-short packet throws to the caller.
    /// </summary>
    private async Task<ReadOnlyMemory<byte>> SendPacketAsync(ReadOnlyMemory<byte> packet, CancellationToken ct, TimeSpan? responseTimeout = null)
    {
        if (packet.Length < IXdOneBootloaderProtocol.MinimumPacketLength)
        {
            throw new ArgumentException("Send Packet is invalid.", nameof(packet));
        }

        try
        {
            if (!await _transport.WriteAsync(packet, ct))
            {
                throw new System.IO.IOException("Failed to write packet to serial transport.");
            }

            // The linked source ends the read when the caller cancels or when the timeout elapses,
            // whichever comes first.
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeoutCts.CancelAfter(responseTimeout ?? DefaultResponseTimeout);

            // The request's magic cookie is passed on, so ReadPacketAsync can reject a reply that
            // does not echo it.
            return await ReadPacketAsync(packet.Span[IXdOneBootloaderProtocol.MagicCookiePosition], timeoutCts.Token);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.LogInformation("Send Packet cancelled.");
            return Array.Empty<byte>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(SendPacketAsync));
            return Array.Empty<byte>();
        }
    }

    /// <summary>
    /// Same length check as SendPacketAsync. Write failures and cancellation are logged and
    /// swallowed, so callers cannot tell the write failed.
    /// </summary>
    private async Task SendPacketNoResponseAsync(ReadOnlyMemory<byte> packet, CancellationToken ct)
    {
        if (packet.Length < IXdOneBootloaderProtocol.MinimumPacketLength)
        {
            throw new ArgumentException("Send Packet is invalid.", nameof(packet));
        }

        try
        {
            if (!await _transport.WriteAsync(packet, ct))
            {
                throw new System.IO.IOException("Failed to write packet to serial transport.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(SendPacketNoResponseAsync));
        }
    }

    /// <summary>
    /// Reads one framed packet and returns its payload, or an empty payload on timeout,
    /// cancellation or any bad frame.
    /// </summary>
    private async Task<ReadOnlyMemory<byte>> ReadPacketAsync(byte magicCookie, CancellationToken ct)
    {
        try
        {
            byte[] singleByte = new byte[1];

            // Bytes before a header byte are discarded. The loop has no count limit; it ends only
            // on a header, cancellation or a closed stream.
            do
            {
                await ReadExactAsync(singleByte, ct);
            } while (singleByte[0] != IXdOneBootloaderProtocol.Header);

            await ReadExactAsync(singleByte, ct);

            // The length byte counts the whole packet, including the header and the length byte
            // itself. For example, a length of 6 means 4 more bytes are read into indexes 2 to 5.
            byte length = singleByte[0];
            if (length < IXdOneBootloaderProtocol.MinimumPacketLength)
            {
                throw new System.IO.InvalidDataException($"Invalid packet length: {length}.");
            }

            byte[] packet = new byte[length];
            packet[IXdOneBootloaderProtocol.HeaderPosition] = IXdOneBootloaderProtocol.Header;
            packet[IXdOneBootloaderProtocol.LengthPosition] = length;

            await ReadExactAsync(packet.AsMemory(2), ct);

            // The protocol checks the assembled packet first; only a packet that passes is then
            // matched on its magic cookie.
            if (!_xdOneBootloaderProtocol.TryValidatePacket(packet, out string error))
            {
                throw new System.IO.InvalidDataException(error);
            }

            if (packet[IXdOneBootloaderProtocol.MagicCookiePosition] != magicCookie)
            {
                throw new System.IO.InvalidDataException($"Magic cookie mismatch. Expected 0x{magicCookie:X2}, got 0x{packet[IXdOneBootloaderProtocol.MagicCookiePosition]:X2}.");
            }

            return _xdOneBootloaderProtocol.GetPayload(packet);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.LogDebug("Packet read cancelled.");
            return Array.Empty<byte>();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, nameof(ReadPacketAsync));
            return Array.Empty<byte>();
        }
    }

    /// <summary>
    /// Fills the whole buffer, looping because a single transport read may return fewer bytes than
    /// asked. For example, a 4-byte buffer may arrive as 3 bytes and then 1. A read of zero or less
    /// is treated as a closed connection.
    /// </summary>
    private async Task ReadExactAsync(Memory<byte> buffer, CancellationToken ct)
    {
        int offset = 0;
        while (offset < buffer.Length)
        {
            // Checks cancellation before each partial read, so a cancelled token stops the loop
            // even between reads.
            ct.ThrowIfCancellationRequested();

            int read = await _transport.ReadAsync(buffer[offset..], ct);
            if (read <= 0)
            {
                throw new System.IO.EndOfStreamException("Serial connection closed while reading.");
            }

            offset += read;
        }
    }
    /// <summary>
    /// A reply byte counts as acknowledged only if it equals the protocol's Ack constant; GetNack
    /// below tests the Nack constant the same way.
    /// </summary>
    private bool GetAck(byte result) => result == IXdOneBootloaderProtocol.Ack;
    private bool GetNack(byte result) => result == IXdOneBootloaderProtocol.Nack;

}
