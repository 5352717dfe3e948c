using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure;
using BreatheLite.Infrastructure.Repositories;
using Bunit;
using Easy.MessageHub;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Components.Tooltip;
using XdOnePlusComms;
using Xunit;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;

// One HOME holds one settings.json, which app-level tests in every class read and some write: classes run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BreatheLite.Tests;

// Test classes that talk to the simulated devices run one at a time, so no two open a port at once.
[CollectionDefinition("Devices", DisableParallelization = true)]
public class DevicesCollection;

// The README's test command plugs in three pairs (an XD One and an XD One Plus each) and an XD One whose
// test dust is too low for a compliance check to pass. A download takes a device's new records and a clear
// or an update wipes them, so each group keeps to its devices.
public static class Pairs
{
    public static readonly string[] Comms = ["XD00001", "XP00002"];
    public static readonly string[] App = ["XD00003", "XP00004"];
    public static readonly string[] Changes = ["XD00005", "XP00006"];
    public static readonly string[] LowDust = ["XD00007"];
}

// App-level tests on a pair of simulated devices (Pairs.Changes, or the pair a class names), through the registrations MauiProgram
// makes and the screens' own components (bUnit). Run with HOME pointed at a temp folder.
public abstract class DevicePairTests : IAsyncLifetime
{
    protected readonly BunitContext _bunit = new();
    protected BunitServiceProvider Services => _bunit.Services;
    protected virtual string[] Pair => Pairs.Changes;

    private static readonly Lazy<bool> Migrated = new(() =>
    {
        using var dbContext = new SqliteDbContext();
        dbContext.Database.Migrate();
        return true;
    });

    protected DevicePairTests()
    {
        _ = Migrated.Value;
        Services.AddLogging().AddXdOnePlusComms().AddBreatheLiteInfrastructure("1.0.0").AddFluentUIComponents()
            .AddScoped<ITooltipService, TooltipService>();
        _bunit.JSInterop.Mode = JSRuntimeMode.Loose;
        Services.Options.ValidateScopes = false; // as the app builds its provider: discovery (singleton) resolves the comms from the root
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _bunit.DisposeAsync(); // services that are only IAsyncDisposable

    // The class's pair (XD One first), or the serials given, as DeviceService holds them once discovery (started by the
    // app settings) has reported them and DeviceService has taken them in (that renews the devices' comms): nothing else
    // talks to the ports after.
    protected async Task<List<XdOneDevice>> PairDevicesAsync(string[]? serials = null)
    {
        serials ??= Pair;
        var discovery = Services.GetRequiredService<IAutomaticDeviceDiscoveryService>();
        var found = new HashSet<string>();
        TaskCompletionSource detected = new(), updated = new();
        discovery.DevicesDetected += (_, devices) =>
        {
            lock (found) { found.UnionWith(devices.Select(d => d.PingResult.SerialNumber)); if (serials.All(found.Contains)) detected.TrySetResult(); }
        };
        Services.GetRequiredService<IMessageHub>().Subscribe<Message>(m =>
        {
            if (detected.Task.IsCompleted && m.MessageType == MessageType.ConnectedDevicesChanged) updated.TrySetResult();
        });
        var deviceService = Services.GetRequiredService<IDeviceService>();
        await updated.Task.WaitAsync(TimeSpan.FromSeconds(30));
        discovery.Stop();
        var devices = deviceService.DeviceCache.Where(d => d.Connected && serials.Contains(d.Serial)).OrderBy(d => d.Model).ToList();
        Assert.True(devices.Count == serials.Length, "no devices: run the tests under stubs/with-device.sh");
        return devices;
    }
}
