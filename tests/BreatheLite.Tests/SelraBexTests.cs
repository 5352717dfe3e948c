/*
 * Runs the registered IBootloader against an in-memory device that takes the place of the serial
 * transport. BootloaderWithFile writes the given lines as a .tdfu file and registers a
 * BootloaderDevice as the ITransportService singleton. Every frame the bootloader sends is then
 * recorded in Sent and answered from the device's queue. The device keeps written bytes by address
 * and returns them on reads, so the tests can check addresses, verification failures, malformed
 * records and cancellation.
 */
using Microsoft.Extensions.DependencyInjection;
using SelraBex;
using SelraBex.Enums;
using SelraBex.Interfaces;
using Xunit;

namespace BreatheLite.Tests;

public class SelraBexTests
{
    private const string Header = "TDFU/1.2.3/TX8061/XD One Plus";
    /// <summary>
    /// A data record of 16 bytes, 00 to 0F, at 0x1000. Its checksum is 0x68 because the bytes
    /// before it sum to 0x98.
    /// </summary>
    private const string Record1 = ":10100000000102030405060708090A0B0C0D0E0F68";
    /// <summary>
    /// A second data record at 0x1010, a start-address record and the end-of-file record.
    /// </summary>
    private static readonly string[] Tail = [":10101000101112131415161718191A1B1C1D1E1F58", ":0400000508001001DE", ":00000001FF"];

    // The device's bootloader as the transport sees it: frames in, answers out, flash kept in a dictionary.
    private sealed class BootloaderDevice : ITransportService
    {
        public readonly List<byte[]> Sent = [];
        /// <summary>
        /// When set, each byte read back has its low bit flipped, so verification never matches
        /// what was written.
        /// </summary>
        public bool Corrupt;
        public Action<byte>? OnCommand; // sees each command as it is sent
        private readonly Dictionary<int, byte> _flash = [];
        private readonly Queue<byte> _out = new();
        /// <summary>
        /// Set by Exit; from then on, Ping answers with 12 zero bytes instead of "BLD".
        /// </summary>
        private bool _inApplication;
        public bool IsOpen { get; private set; }
        public Task<bool> OpenAsync(string port, CancellationToken ct = default) => Task.FromResult(IsOpen = true);
        public Task<bool> CloseAsync(CancellationToken ct = default) { IsOpen = false; return Task.FromResult(true); }
        public List<string> GetAvailablePorts() => ["/dev/cu.usbmodem1"];
        public void Dispose() { }

        public Task<bool> WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken ct = default)
        {
            byte[] f = buffer.ToArray();
            Sent.Add(f);
            OnCommand?.Invoke(f[3]);
            // The frame is 0xAA, a length byte, f[2], the command, the payload, then two sum
            // bytes. The payload begins with the address, read with BitConverter in host byte
            // order.
            byte[] p = f[4..^2];
            int address = p.Length >= 4 ? BitConverter.ToInt32(p) : 0;
            // Write and Read payloads carry the address (4 bytes), a count (1 byte) and, for
            // writes, the data. A read reply echoes those 5 bytes before the stored bytes.
            // Commands with no case get the one-byte reply 1.
            byte[]? reply = (XdOneCommand)f[3] switch
            {
                XdOneCommand.Ping => _inApplication ? new byte[12] : "BLD"u8.ToArray(),
                XdOneCommand.WriteFirmware => Store(address, p[5..]),
                XdOneCommand.ReadFirmware => [.. p[..5], .. Enumerable.Range(address, p[4]).Select(a => (byte)(_flash[a] ^ (Corrupt ? 1 : 0)))],
                XdOneCommand.Exit => Restart(),
                XdOneCommand.DeviceUnlock => [p.Length == 1 ? (byte)0 : (byte)1],
                _ => [1],
            };
            // Exit returns null, so nothing is queued for it.
            if (reply is not null)
            {
                // The length covers the whole frame, including its 6 fixed bytes; a reply of [1]
                // gives a 7-byte frame. f[2] and the command are echoed back.
                byte[] r = [0xAA, (byte)(reply.Length + 6), f[2], f[3], .. reply, 0, 0];
                int sum = r[..^2].Sum(b => b);
                // The 16-bit sum of every byte before it, high byte first.
                r[^2] = (byte)(sum >> 8);
                r[^1] = (byte)sum;
                foreach (byte b in r) _out.Enqueue(b);
            }
            return Task.FromResult(true);
        }

        private byte[] Store(int address, byte[] data)
        {
            for (int i = 0; i < data.Length; i++) _flash[address + i] = data[i];
            return [1];
        }

        private byte[]? Restart() { _inApplication = true; return null; }

        public async Task<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
        {
            while (_out.Count == 0) await Task.Delay(5, ct);
            int n = 0;
            while (n < buffer.Length && _out.Count > 0) buffer.Span[n++] = _out.Dequeue();
            return n;
        }
    }

    /// <summary>
    /// The device is the ITransportService singleton, so the bootloader sends every frame to it.
    /// </summary>
    private static (IBootloader, BootloaderDevice, string) BootloaderWithFile(params string[] lines)
    {
        var device = new BootloaderDevice();
        var provider = new ServiceCollection().AddLogging().AddSelraBex()
            .AddSingleton<ITransportService>(device).BuildServiceProvider();
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "firmware.tdfu");
        File.WriteAllLines(file, lines);
        return (provider.GetRequiredService<IBootloader>(), device, file);
    }

    [Fact]
    public async Task UpdateWritesEachRecordAtItsFullAddressAndReadsItBack()
    {
        // The type 4 record sets the upper address to 0x0800.
        var (bootloader, device, file) = BootloaderWithFile([Header, ":020000040800F2", Record1, .. Tail]);

        Assert.True(await bootloader.UpdateFirmwareAsync(Model.XdOnePlus, file, "AB12345", "Line 3", "/dev/cu.usbmodem1"));

        Assert.Equal(BootloaderState.Complete, bootloader.State);
        var writes = device.Sent.Where(f => f[3] == (byte)XdOneCommand.WriteFirmware).ToList();
        // Only the two data records produce writes.
        Assert.Equal(2, writes.Count);
        // AA, length 27, cookie 02, Write, address 0x08001000 LE, 16 bytes, then the 16-bit sum 0x016B.
        Assert.Equal(Convert.FromHexString("AA1B020400100008" + "10" + "000102030405060708090A0B0C0D0E0F" + "016B"), writes[0]);
        // The second record's full address is 0x08001010, little-endian, with 16 bytes.
        Assert.Equal(Convert.FromHexString("10100008" + "10"), writes[1][4..9]);
        // There are as many reads with 0x01 in the third byte as there are data records.
        Assert.Equal(2, device.Sent.Count(f => f[3] == (byte)XdOneCommand.ReadFirmware && f[2] == 0x01));
    }

    [Fact]
    public async Task MalformedHexRecordIsRefusedBeforeAnyWrite()
    {
        // The correct checksum for these bytes is F2 (they sum to 0x0E), so F3 makes the record
        // fail to parse.
        var (bootloader, device, file) = BootloaderWithFile([Header, ":020000040800F3", Record1, .. Tail]);

        await Assert.ThrowsAsync<FormatException>(() => bootloader.UpdateFirmwareAsync(Model.XdOnePlus, file, "AB12345", "Line 3", "/dev/cu.usbmodem1"));

        // The file is parsed in full before anything is written to the device.
        Assert.DoesNotContain(device.Sent, f => f[3] == (byte)XdOneCommand.WriteFirmware);
    }

    [Fact]
    public async Task A_failed_update_inside_Prepare_keeps_its_error_message_past_the_close()
    {
        var (bootloader, device, file) = BootloaderWithFile([Header, Record1, .. Tail]);
        // Every read-back is corrupted, and only one attempt is allowed, so verification fails at
        // once.
        device.Corrupt = true;
        bootloader.MaxRetries = 1;

        await bootloader.PrepareForUpdateAsync(Model.XdOnePlus, file, "AB12345", "Line 3", "/dev/cu.usbmodem1");

        Assert.Equal(BootloaderState.Error, bootloader.State);
        Assert.Equal("Verify Firmware failed.", bootloader.Status);
    }

    [Fact]
    public async Task An_update_cancelled_midway_closes_the_port_so_the_next_one_opens_its_own()
    {
        var (bootloader, device, file) = BootloaderWithFile([Header, Record1, .. Tail]);
        using var cts = new CancellationTokenSource();
        // The token is cancelled as soon as the Erase command goes out.
        device.OnCommand = command => { if (command == (byte)XdOneCommand.Erase) cts.Cancel(); }; // the dialog is closed while erasing

        Assert.False(await bootloader.PrepareForUpdateAsync(Model.XdOnePlus, file, "AB12345", "Line 3", "/dev/cu.usbmodem1", cts.Token));

        Assert.Equal("Operation was cancelled.", bootloader.Status);
        // The port is closed again after cancellation, leaving it free for the next update to
        // open.
        Assert.False(device.IsOpen);
    }
}
