using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure;
using BreatheLite.Infrastructure.Repositories;
using Jalmebex.Particulates.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SelraBex;
using XdOnePlusComms;
using XdOnePlusComms.Enums;
using Xunit;

namespace BreatheLite.Tests;

// 002 as MauiProgram joins it: the same registration calls and Database.Migrate(), against the simulated
// devices that stubs/with-device.sh plugs in. Run with HOME pointed at a temp folder (MultiPlatform keeps
// the database and settings.json under $HOME/.BreatheLite).
[Collection("Devices")]
public class InfrastructureTests
{
    private static readonly Lazy<bool> Migrated = new(() =>
    {
        using var dbContext = new SqliteDbContext();
        dbContext.Database.Migrate();
        return true;
    });

    private static ServiceProvider Provider()
    {
        _ = Migrated.Value;
        return new ServiceCollection().AddLogging().AddXdOnePlusComms().AddSelraBex()
            .AddBreatheLiteInfrastructure("1.0.0").BuildServiceProvider();
    }

    private static (DateTime From, DateTime To) AllTime => (DateTime.Now.AddDays(-30), DateTime.Now.AddDays(1));

    [Fact]
    public async Task Every_registered_service_resolves()
    {
        var services = new ServiceCollection().AddLogging().AddXdOnePlusComms().AddSelraBex().AddBreatheLiteInfrastructure("1.0.0");
        _ = Migrated.Value;
        await using var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();

        foreach (var descriptor in services.Where(d => !d.ServiceType.IsGenericTypeDefinition))
        {
            Assert.NotNull(scope.ServiceProvider.GetRequiredService(descriptor.ServiceType));
        }
    }

    [Fact]
    public void Migrate_on_a_fresh_file_creates_every_table_and_the_seeds()
    {
        string file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.db");
        using var dbContext = new SqliteDbContext(new DbContextOptionsBuilder<SqliteDbContext>().UseSqlite($"Data Source={file}").Options);

        dbContext.Database.Migrate();

        var tables = dbContext.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();
        Assert.All(dbContext.Model.GetEntityTypes(), e => Assert.Contains(e.GetTableName(), tables));
        Assert.Equal(["Default", "Flour Dust", "Metal Fabrication", "Stone", "Wood"], dbContext.ParticleDensities.Select(p => p.Name).OrderBy(n => n).ToList());
        var template = Assert.Single(dbContext.DeviceSettingsTemplates);
        Assert.Equal(("Default", OperatingMode.Normal, PmSizes.PM10, Units.µg_m3), (template.Name, template.OperatingMode, template.PmSize, template.Units));
    }

    [Fact]
    public async Task Discovery_raises_DevicesDetected_for_each_device_with_its_details()
    {
        await using var provider = Provider();
        var discovery = provider.GetRequiredService<IAutomaticDeviceDiscoveryService>();
        var found = new List<DeviceDiscoveryInfo>();
        var both = new TaskCompletionSource();
        discovery.DevicesDetected += (_, devices) =>
        {
            lock (found) { found.AddRange(devices.Where(d => Pairs.App.Contains(d.PingResult.SerialNumber))); if (found.Count >= 2) both.TrySetResult(); }
        };

        discovery.Start();
        await both.Task.WaitAsync(TimeSpan.FromSeconds(30));
        discovery.Stop();

        Assert.Contains(found, d => d.PingResult.Model == XdOneModels.XdOne);
        Assert.All(found, d =>
        {
            Assert.Matches("^[A-Z]{2}[0-9]{5}$", d.PingResult.SerialNumber);
            Assert.NotEmpty(d.Name);
            Assert.Matches(@"^\d+\.\d+\.\d+$", d.FirmwareVersion);
            Assert.InRange(d.BatteryLevel, (byte)1, (byte)100);
        });
        // Only the XD One Plus keeps a compliance deadline; it is read from the device, not left at "due now".
        var plus = Assert.Single(found, d => d.PingResult.Model == XdOneModels.XdOnePlus);
        Assert.True(plus.ComplianceDueDate > DateTime.Now.AddDays(30), plus.ToString());
    }

    [Fact]
    public async Task Downloads_go_into_the_database_and_read_back_in_ug_and_mg()
    {
        await using var provider = Provider();
        using var scope = provider.CreateScope();
        var services = scope.ServiceProvider;
        var deviceService = services.GetRequiredService<IDeviceService>();
        // DeviceService takes the devices that discovery (started by the app settings) reports.
        for (int i = 0; i < 60 && deviceService.DeviceCache.Count(d => d.Connected && Pairs.App.Contains(d.Serial)) < 2; i++) await Task.Delay(500);
        var devices = deviceService.DeviceCache.Where(d => d.Connected && Pairs.App.Contains(d.Serial)).ToList();
        Assert.True(devices.Count >= 2, "no devices: run the tests under stubs/with-device.sh");
        services.GetRequiredService<IAutomaticDeviceDiscoveryService>().Stop();
        var (from, to) = AllTime;

        foreach (var device in devices)
        {
            var (_, telemetry) = await device.DownloadTelemetryAsync(CancellationToken.None);
            var (_, alarms) = await device.DownloadAlarmsAsync(CancellationToken.None);
            var (_, events) = await device.DownloadEventsAsync(CancellationToken.None);
            Assert.NotEmpty(telemetry);
            Assert.NotEmpty(events);
            Assert.Equal(telemetry.Count, await services.GetRequiredService<ITelemetryService>().InsertAsync(device.Serial, telemetry));
            if (alarms.Count > 0) Assert.True(await services.GetRequiredService<IAlarmService>().InsertAsync(alarms, device.Serial));
            Assert.True(await services.GetRequiredService<IDeviceEventService>().InsertAsync(events, device.Serial));

            var ug = (await services.GetRequiredService<ITelemetryService>().GetAsync(device.Serial, from, to, Units.µg_m3))!;
            var mg = (await services.GetRequiredService<ITelemetryService>().GetAsync(device.Serial, from, to, Units.mg_m3))!;
            Assert.Equal(telemetry.Count, ug.Count);
            Assert.Equal(telemetry.Select(t => t.Pm10Live), ug.Select(t => t.Pm10Live));
            Assert.All(ug.Zip(mg), p => Assert.Equal(p.First.Pm10Twa / 1000, p.Second.Pm10Twa, 0.0001f));

            var alarmsUg = await services.GetRequiredService<IAlarmService>().GetAsync(device.Serial, from, to, Units.µg_m3);
            var alarmsMg = await services.GetRequiredService<IAlarmService>().GetAsync(device.Serial, from, to, Units.mg_m3);
            Assert.Equal(alarms.Count, alarmsUg.Count);
            Assert.All(alarmsUg, a => Assert.Equal(Units.µg_m3, a.Units));
            Assert.All(alarmsUg.Zip(alarmsMg), p => Assert.Equal(p.First.Value / 1000, p.Second.Value, 0.0001f));
            Assert.Equal(alarms.Count(a => a.Event == EventType.ThresholdAlarmDetected), alarmsUg.Count(a => a.AlarmType == AlarmTypes.STEL));

            Assert.Equal(events.Count, (await services.GetRequiredService<IDeviceEventService>().GetAsync(device.Serial, from, to)).Count);

            if (device.Model == XdOneModels.XdOnePlus)
            {
                var (_, summaries) = await device.DownloadShiftSummariesAsync(CancellationToken.None);
                Assert.NotEmpty(summaries);
                Assert.Equal(summaries.Count, await services.GetRequiredService<IShiftSummaryService>().InsertAsync(device.Serial, summaries));
                var summariesUg = (await services.GetRequiredService<IShiftSummaryService>().GetAsync(device.Serial, from, to, Units.µg_m3))!;
                var summariesMg = (await services.GetRequiredService<IShiftSummaryService>().GetAsync(device.Serial, from, to, Units.mg_m3))!;
                Assert.Equal(summaries.Count, summariesUg.Count);
                Assert.All(summariesUg.Zip(summariesMg), p => Assert.Equal(p.First.Pm10Twa / 1000, p.Second.Pm10Twa, 0.0001f));
            }
        }
    }
}
