using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using SelraBex;
using SelraBex.Enums;
using XdOnePlusComms;
using XdOnePlusComms.Enums;
using Xunit;

namespace BreatheLite.Tests;

internal static class Tdfu
{
    // FirmwareUpdateService reads its base address once, so the firmware server stand-in's address is
    // set before any test runs: a free port on 127.0.0.1.
    [ModuleInitializer]
    internal static void PointAtFirmwareServer()
    {
        // Port 0 lets the OS choose a free port, which is then read back from LocalEndpoint. The
        // listener is disposed when the method returns, so it no longer holds the port.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable("BREATHELITE_FIRMWARE_URL", $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
    }

    // A .tdfu file: header, an upper address, 40 data records of 16 bytes (the image starts with the
    // header's version, NUL-ended), end of file.
    public static string Write(string folder, string name, string header, int seed)
    {
        // The type 4 record sets the upper address to 0x0800, so the data records at 0x1000 onward
        // land at 0x08001000 onward.
        var lines = new List<string> { header, Record(0, 4, [0x08, 0x00]) };
        var random = new Random(seed);
        // For "TDFU/2.0.0/…", Split('/')[1] is "2.0.0", so the image starts with its 5 ASCII bytes
        // and a NUL, followed by 640 seeded random bytes. Only the first 640 of those 646 bytes
        // are written. The same seed always gives the same image.
        byte[] image = [.. Encoding.ASCII.GetBytes(header.Split('/')[1] + "\0"), .. Enumerable.Range(0, 640).Select(_ => (byte)random.Next(256))];
        for (int i = 0; i < 40; i++)
        {
            lines.Add(Record(0x1000 + i * 16, 0, image[(i * 16)..(i * 16 + 16)]));
        }
        // End-of-file record: no data, type 1, checksum FF.
        lines.Add(":00000001FF");
        string path = Path.Combine(folder, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    private static string Record(int address, byte type, byte[] data)
    {
        // Byte count, address high and low bytes, type, then the data; only the low 16 bits of the
        // address fit.
        byte[] bytes = [(byte)data.Length, (byte)(address >> 8), (byte)address, type, .. data];
        // The checksum is the negated byte sum truncated to a byte, so all bytes sum to zero. For
        // Record(0, 4, [0x08, 0x00]): the sum is 0x0E and the checksum is 0xF2, giving
        // ":020000040800F2".
        return ":" + Convert.ToHexString([.. bytes, (byte)-bytes.Sum(b => b)]);
    }
}

// The bootloader as the app registers it (AddSelraBex) and FirmwareDialog calls it, against the
// simulated devices of Pairs.Changes: an update wipes a device's memory.
[Collection("Devices")]
public class FirmwareTests
{
    /// <summary>
    /// Opens each port in turn and pings it, skipping ports that fail to open. It returns only a
    /// device in its application (not bootloader mode) with the wanted serial. The finally block
    /// closes the port even on the returning path, after the name, record total and version are
    /// read, so callers get the port name with the port closed.
    /// </summary>
    private static async Task<(string Port, string Name, uint Records, string Firmware)> FindAsync(IXdOnePlusComms comms, string serial)
    {
        foreach (var port in comms.GetComPorts())
        {
            if (!comms.Open(port)) continue;
            try
            {
                var ping = await comms.PingAsync(port);
                if (ping.SerialNumber == serial && !ping.BootloaderMode)
                {
                    return (port, await comms.GetDeviceNameAsync(), (await comms.GetTelemetryCountAsync()).Total, await comms.GetFirmwareVersionAsync());
                }
            }
            finally
            {
                comms.Close();
            }
        }
        throw new InvalidOperationException($"{serial} not found: run the tests under stubs/with-device.sh");
    }

    private static ServiceProvider Provider() =>
        new ServiceCollection().AddLogging().AddXdOnePlusComms().AddSelraBex().BuildServiceProvider();

    [Theory]
    [InlineData(0, Model.XdOne, "TX8060/XD One")]
    [InlineData(1, Model.XdOnePlus, "TX8061/XD One Plus")]
    public async Task Update_from_a_tdfu_file_ends_in_Complete_with_the_image_read_back(int pair, Model model, string product)
    {
        await using var provider = Provider();
        var comms = provider.GetRequiredService<IXdOnePlusComms>();
        var bootloader = provider.GetRequiredService<IBootloader>();
        string serial = Pairs.Changes[pair];
        // The device name is needed because the bootloader calls take it alongside the serial and
        // port.
        var (port, name, _, _) = await FindAsync(comms, serial);
        // The product in the header matches the model under test, and the pair index doubles as
        // the image seed.
        string file = Tdfu.Write(Directory.CreateTempSubdirectory().FullName, "firmware.tdfu", $"TDFU/2.0.0/{product}", pair);

        // For the XD One Plus, PrepareForUpdateAsync alone is expected to run the whole update
        // through to Complete.
        Assert.True(await bootloader.PrepareForUpdateAsync(model, file, serial, name, port));
        if (model == Model.XdOne)
        {
            // The XD One waits for its button, then the dialog's Update button.
            Assert.Equal(BootloaderState.AwaitingUserAction, bootloader.State);
            Assert.True(await bootloader.UpdateFirmwareAsync(model, file, serial, name, port));
        }

        Assert.Equal(BootloaderState.Complete, bootloader.State);
        Assert.Equal(100, bootloader.DownloadPercentage);
        Assert.Equal(100, bootloader.VerificationPercentage);
        // Back in its application, under its own serial and name, running the version the file carries.
        var after = await FindAsync(comms, serial);
        Assert.Equal((name, "2.0.0"), (after.Name, after.Firmware));
    }

    [Fact]
    public async Task A_file_for_the_other_model_is_refused_and_the_device_untouched()
    {
        await using var provider = Provider();
        var comms = provider.GetRequiredService<IXdOnePlusComms>();
        var bootloader = provider.GetRequiredService<IBootloader>();
        string serial = Pairs.Changes[0];
        var (port, name, records, _) = await FindAsync(comms, serial);
        // An XD One Plus file offered for the XD One at Pairs.Changes[0].
        string file = Tdfu.Write(Directory.CreateTempSubdirectory().FullName, "firmware.tdfu", "TDFU/2.0.0/TX8061/XD One Plus", 2);

        Assert.False(await bootloader.PrepareForUpdateAsync(Model.XdOne, file, serial, name, port));

        Assert.Equal(BootloaderState.Error, bootloader.State);
        Assert.Equal("firmware file is not compatible with the selected device.", bootloader.Status);
        // The record count may grow as the device keeps logging, but it must not fall, since an
        // update wipes the device's memory.
        Assert.InRange((await FindAsync(comms, serial)).Records, records, uint.MaxValue);
    }
}

// FirmwareUpdateService as the app registers it, against the firmware server stand-in on 127.0.0.1.
public class FirmwareUpdateServiceTests
{
    [Fact]
    public async Task Newer_firmware_is_downloaded_when_its_hash_matches_and_dropped_when_not()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        Tdfu.Write(folder, "one-1.0.0.tdfu", "TDFU/1.0.0/TX8060/XD One", 3);
        string newest = Tdfu.Write(folder, "one-9.1.0.tdfu", "TDFU/9.1.0/TX8060/XD One", 4);
        // Only the Plus file gets a .sha512 sidecar here, and the assertions at the end expect
        // that file to be dropped.
        File.WriteAllText(Tdfu.Write(folder, "plus-9.2.0.tdfu", "TDFU/9.2.0/TX8061/XD One Plus", 5) + ".sha512", new string('0', 128));
        string url = Environment.GetEnvironmentVariable("BREATHELITE_FIRMWARE_URL")!;
        // Five levels above a build output folder such as
        // tests/BreatheLite.Tests/bin/Debug/net10.0/ is the repository root.
        string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        // The parent of the output folder is the configuration name, so the server is run from the
        // same configuration as the tests.
        string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        using var server = Process.Start("dotnet", [Path.Combine(root, "stubs/FirmwareServer/bin", configuration, "net10.0/FirmwareServer.dll"),
            "--folder", folder, "--port", new Uri(url).Port.ToString()]);
        try
        {
            using var http = new HttpClient();
            // Polls the XD One manifest every 200 ms, up to 100 tries, until the server process
            // answers.
            for (int i = 0; i < 100; i++)
            {
                try { await http.GetStringAsync(url + "/public/release/firmware/xdone/xdone.xml"); break; }
                catch (HttpRequestException) { await Task.Delay(200); }
            }
            await using var provider = new ServiceCollection().AddLogging().AddXdOnePlusComms().AddSelraBex()
                .AddBreatheLiteInfrastructure("1.0.0").BuildServiceProvider();
            var service = provider.GetRequiredService<IFirmwareUpdateService>();

            Assert.True(await service.StartAsync());

            // 1.4.2 is older than the newest XD One file, 9.1.0, so an update is offered; at 9.1.0
            // itself none is.
            Assert.True(service.IsUpdateAvailable(XdOneModels.XdOne, "1.4.2"));
            Assert.False(service.IsUpdateAvailable(XdOneModels.XdOne, "9.1.0"));
            var latest = service.GetDeviceLatestFirmware(XdOneModels.XdOne)!;
            Assert.Equal("9.1.0", latest.Version);
            // Equal digests show the downloaded file is byte for byte the one served.
            Assert.Equal(SHA512.HashData(File.ReadAllBytes(newest)), SHA512.HashData(File.ReadAllBytes(latest.FilePath)));
            // The XD One Plus file doesn't match its manifest's hash: nothing of it is kept or offered.
            Assert.False(service.IsUpdateAvailable(XdOneModels.XdOnePlus, "1.4.2"));
            Assert.Null(service.GetDeviceLatestFirmware(XdOneModels.XdOnePlus));
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(latest.FilePath)!, "XdOnePlus*"));
        }
        finally
        {
            // Kill(true) also ends child processes. It sits in finally so the server stops even
            // when an assertion fails.
            server!.Kill(true);
        }
    }
}
