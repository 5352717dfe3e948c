using Jalmebex.Particulates.Enums;
using Microsoft.Extensions.DependencyInjection;
using XdOnePlusComms;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;
using Xunit;

namespace BreatheLite.Tests;

// Against the simulated devices that stubs/with-device.sh plugs in (an XD One and an XD One Plus by
// default), through 004's own code as the app resolves it. Devices are found only through GetComPorts.
[Collection("Devices")]
public class DeviceTests
{
    private static IXdOnePlusComms Comms() =>
        new ServiceCollection().AddLogging().AddXdOnePlusComms().BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IXdOnePlusComms>();

    // Opens each listed port in turn, pings it and runs the check on it; returns the pings.
    private static async Task<List<XdOnePlusPingResult>> ForEachDevice(Func<IXdOnePlusComms, XdOnePlusPingResult, Task> check)
    {
        var comms = Comms();
        var pings = new List<XdOnePlusPingResult>();
        foreach (var port in comms.GetComPorts())
        {
            Assert.True(comms.Open(port), port);
            try
            {
                var ping = await comms.PingAsync(port);
                if (!Pairs.Comms.Contains(ping.SerialNumber)) continue;
                pings.Add(ping);
                await check(comms, ping);
            }
            finally
            {
                comms.Close();
            }
        }
        Assert.True(pings.Count >= 2, "no devices: run the tests under stubs/with-device.sh");
        return pings;
    }

    [Fact]
    public void GetComPorts_lists_the_devices_as_usb_modems()
    {
        var ports = Comms().GetComPorts();

        Assert.True(ports.Count >= 2, "no devices: run the tests under stubs/with-device.sh");
        Assert.All(ports, p => Assert.StartsWith("/dev/cu.usbmodem", p));
    }

    [Fact]
    public async Task Ping_gives_each_serial_and_model()
    {
        var pings = await ForEachDevice((_, _) => Task.CompletedTask);

        Assert.All(pings, p => Assert.Matches("^[A-Za-z]{2}[0-9]{5}$", p.SerialNumber));
        Assert.All(pings, p => Assert.False(p.BootloaderMode));
        Assert.Equal(pings.Count, pings.Select(p => p.SerialNumber).Distinct().Count());
        Assert.Contains(pings, p => p.Model == XdOneModels.XdOne);
        Assert.Contains(pings, p => p.Model == XdOneModels.XdOnePlus);
    }

    [Fact]
    public async Task Telemetry_download_returns_as_many_records_as_counted()
    {
        await ForEachDevice(async (comms, ping) =>
        {
            var counted = await comms.GetTelemetryCountAsync();
            uint passes = 0;
            comms.TelemetryDownloadProgress += (_, i) => passes = i;

            var (status, records) = await comms.GetTelemetryAsync(ping.Model, CancellationToken.None);

            Assert.Equal(Status.NoMoreData, status);
            Assert.True(counted.New > 0);
            // The device logs on at its log rate, so one record may have been added since the count.
            Assert.Equal((int)passes, records.Count);
            Assert.InRange(passes, counted.New, counted.New + 1);
            Assert.All(records, r =>
            {
                Assert.Equal(Status.OK, r.Status);
                Assert.InRange(r.Pm10Live, 1f, 100_000f);
                Assert.True(r.Pm1Live < r.Pm25Live && r.Pm25Live < r.Pm425Live && r.Pm425Live < r.Pm10Live);
                Assert.InRange(r.Pm10Stel, 1f, 100_000f);
                Assert.InRange(r.Timestamp, DateTimeOffset.UtcNow.AddDays(-30), DateTimeOffset.UtcNow.AddMinutes(1));
            });
            Assert.True(records.Zip(records.Skip(1)).All(p => p.First.Timestamp < p.Second.Timestamp));
            Assert.InRange((await comms.GetTelemetryCountAsync()).New, 0u, 1u);
        });
    }

    [Fact]
    public async Task Alarm_download_gives_stel_and_twa_alarms_with_threshold_value_and_pm_size()
    {
        await ForEachDevice(async (comms, ping) =>
        {
            var pmSize = await comms.GetPmSizeAsync();

            var (_, stel) = await comms.GetStelAlarmsAsync(ping.Model, CancellationToken.None);
            var (_, twa) = await comms.GetTwaAlarmsAsync(ping.Model, CancellationToken.None);

            Assert.NotEmpty(stel);
            Assert.NotEmpty(twa);
            Assert.All(stel, a => Assert.Equal(EventType.ThresholdAlarmDetected, a.Event));
            Assert.All(twa, a => Assert.Equal(EventType.FlowAlarmCreated, a.Event));
            Assert.All(stel.Concat(twa), a =>
            {
                Assert.True((float)a.Events[EventKeys.Value] > (float)a.Events[EventKeys.Threshold]);
                Assert.True((float)a.Events[EventKeys.Threshold] > 0);
                Assert.Equal(pmSize, a.Events[EventKeys.PmSize]);
            });
        });
    }

    [Fact]
    public async Task Device_name_and_alarm_thresholds_round_trip()
    {
        await ForEachDevice(async (comms, ping) =>
        {
            var name = await comms.GetDeviceNameAsync();
            var thresholds = await comms.GetAlarmThresholdsAsync();
            var newThresholds = new XdOnePlusAlarmThresholds(thresholds.Stel + 250f, thresholds.Twa + 125.5f);

            Assert.True(await comms.SetDeviceNameAsync("Round trip " + ping.SerialNumber));
            Assert.True(await comms.SetAlarmThresholdsAsync(newThresholds));

            Assert.Equal("Round trip " + ping.SerialNumber, await comms.GetDeviceNameAsync());
            Assert.Equal(newThresholds, await comms.GetAlarmThresholdsAsync());
            Assert.True(await comms.SetDeviceNameAsync(name) && await comms.SetAlarmThresholdsAsync(thresholds));
        });
    }
}
