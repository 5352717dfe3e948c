using Microsoft.Extensions.DependencyInjection;
using XdOnePlusComms;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;
using Xunit;

namespace BreatheLite.Tests;

// Against the simulated devices that stubs/with-device.sh plugs in (an XD One and an XD One Plus by
// default), through XdOnePlusComms' own code as the app resolves it. Devices are found only through GetComPorts.
[Collection("Devices")]
public class DeviceTests
{
    [Fact]
    public async Task Ping_gives_each_serial_and_model()
    {
        var comms = new ServiceCollection().AddLogging().AddXdOnePlusComms().BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IXdOnePlusComms>();
        var pings = new List<XdOnePlusPingResult>();
        foreach (var port in comms.GetComPorts())
        {
            Assert.True(comms.Open(port), port);
            try
            {
                var ping = await comms.PingAsync(port);
                if (Pairs.Comms.Contains(ping.SerialNumber)) pings.Add(ping);
            }
            finally
            {
                comms.Close();
            }
        }

        Assert.True(pings.Count >= 2, "no devices: run the tests under stubs/with-device.sh");
        Assert.All(pings, p => Assert.Matches("^[A-Za-z]{2}[0-9]{5}$", p.SerialNumber));
        Assert.All(pings, p => Assert.False(p.BootloaderMode));
        Assert.Equal(pings.Count, pings.Select(p => p.SerialNumber).Distinct().Count());
        Assert.Contains(pings, p => p.Model == XdOneModels.XdOne);
        Assert.Contains(pings, p => p.Model == XdOneModels.XdOnePlus);
    }
}
