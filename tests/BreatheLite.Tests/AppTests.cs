using System.Text.Json;
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure;
using BreatheLite.Infrastructure.Repositories;
using BreatheLite.Razor.Dialogs;
using BreatheLite.Razor.Pages;
using Bunit;
using Easy.MessageHub;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Components.Tooltip;
using SelraBex;
using XdOnePlusComms;
using XdOnePlusComms.Enums;
using Xunit;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;

namespace BreatheLite.Tests;

// App settings, notifications and the welcome / What's New wizard, through MauiProgram's registrations.
// No device is needed: each test keeps its own database file (the factory's options point at it), and
// discovery, which loading the settings starts, is stopped before its first tick (5 s), so no test here
// opens a port. settings.json is one per HOME and other classes rely on it: it is put back as it was.
// Run with HOME pointed at a temp folder.
[CollectionDefinition("App")]
public class AppCollection;

[Collection("App")]
public class AppTests : IDisposable
{
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.db");

    // MauiProgram's calls, with the database file of this test.
    internal static IServiceCollection Register(IServiceCollection services, string database, string version) =>
        services.AddLogging().AddFluentUIComponents().AddXdOnePlusComms().AddSelraBex()
            .AddBreatheLiteInfrastructure(version).AddScoped<ITooltipService, TooltipService>()
            .AddDbContextFactory<SqliteDbContext>(o => o.UseSqlite($"Data Source={database}"), ServiceLifetime.Singleton);

    private ServiceProvider Provider(string version = "1.0.0")
    {
        var provider = Register(new ServiceCollection(), _database, version).BuildServiceProvider();
        using var context = provider.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContext();
        context.Database.Migrate();
        return provider;
    }

    public void Dispose() => File.Delete(_database);

    // Loads the settings as the app does (that starts discovery when they say so), then stops discovery.
    private static async Task<IAppSettingsService> SettingsAsync(IServiceProvider services)
    {
        var settings = services.GetRequiredService<IAppSettingsService>();
        await settings.GetSettingsAsync();
        services.GetRequiredService<IAutomaticDeviceDiscoveryService>().Stop();
        return settings;
    }

    [Fact]
    public async Task Settings_saved_to_settings_json_are_loaded_back_by_the_next_start()
    {
        var saved = new AppSettings { AutoDetection = true, AdvancedAnalysisMode = true, ShowTimestampsOnVideoChart = true };
        string original;
        await using (var provider = Provider())
        {
            var settings = await SettingsAsync(provider);
            original = File.ReadAllText(MultiPlatform.SettingsPath);
            settings.AppSettings = saved;
            Assert.True(await settings.SaveAsync());
            provider.GetRequiredService<IAutomaticDeviceDiscoveryService>().Stop();
        }

        try
        {
            Assert.Equal(JsonSerializer.Serialize(saved), File.ReadAllText(MultiPlatform.SettingsPath));
            await using var restarted = Provider();
            // Loaded once the service is built: the first screen reads them without waiting.
            var loaded = restarted.GetRequiredService<IAppSettingsService>().AppSettings.ToString();
            restarted.GetRequiredService<IAutomaticDeviceDiscoveryService>().Stop();
            Assert.Equal(saved.ToString(), loaded);
        }
        finally
        {
            File.WriteAllText(MultiPlatform.SettingsPath, original);
        }
    }

    [Fact]
    public async Task Notification_is_counted_until_marked_read_and_clear_all_empties_the_list()
    {
        await using var provider = Provider();
        var notifications = provider.GetRequiredService<IAppNotificationService>();
        int published = 0;
        provider.GetRequiredService<IMessageHub>().Subscribe<Message>(m => { if (m.MessageType == MessageType.Notifications) published++; });

        var first = new AppNotification("XD00001", NotificationType.Download, "Data Downloaded", "Telemetry: 1");
        Assert.True(await notifications.AddAsync(first));
        Assert.True(await notifications.AddAsync(new AppNotification("XD00001", NotificationType.Device, "Device Archived", "archived")));
        Assert.Equal(2, published); // the badge and the panel re-render on it
        Assert.Equal(2, notifications.NotificationCache.Count);

        Assert.True(await notifications.MarkAsReadAsync(first));
        Assert.Equal("Device Archived", Assert.Single(notifications.NotificationCache).Title);

        Assert.True(await notifications.ClearAllNotificationsAsync());
        Assert.Empty(notifications.NotificationCache);
        await using var restarted = Provider();
        Assert.Empty(restarted.GetRequiredService<IAppNotificationService>().NotificationCache);
    }

    [Fact]
    public async Task Purge_deletes_read_notifications_older_than_30_days_by_their_local_timestamp()
    {
        await using var provider = Provider();
        using (var context = provider.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContext())
        {
            // Timestamps are local (AppNotification takes DateTime.Now); one just inside the 30 days, one just past.
            foreach (var (title, age) in new[] { ("inside", TimeSpan.FromDays(30) - TimeSpan.FromMinutes(5)), ("past", TimeSpan.FromDays(30) + TimeSpan.FromMinutes(5)) })
            {
                var notification = new AppNotification("system", NotificationType.Info, title, title) { IsRead = true };
                context.AppNotifications.Add(notification);
                context.Entry(notification).Property(n => n.Timestamp).CurrentValue = DateTime.Now - age;
            }
            await context.SaveChangesAsync();
        }

        Assert.True(await provider.GetRequiredService<IAppNotificationService>().RemoveOldNotificationsAsync());

        using var check = provider.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContext();
        Assert.Equal("inside", Assert.Single(check.AppNotifications).Title);
    }

    [Fact]
    public async Task First_start_opens_the_welcome_wizard_and_a_higher_version_opens_Whats_New()
    {
        await using (var first = Provider("1.0.0"))
        {
            var versions = first.GetRequiredService<IVersionTrackingService>();
            Assert.True(await versions.IsFirstRunAsync());
            Assert.False(await versions.IsUpgradedAsync());
            Assert.Contains("Automatic Device Detection", await HomeDialogAsync("1.0.0", "Welcome to BreatheLITE"));

            await versions.MarkVersionAsSeenAsync(); // what the wizard's last step does
            Assert.False(await versions.IsFirstRunAsync());
            Assert.False(await versions.IsUpgradedAsync());
        }

        await using var upgraded = Provider("1.1.0");
        Assert.True(await upgraded.GetRequiredService<IVersionTrackingService>().IsUpgradedAsync());
        var factory = upgraded.GetRequiredService<IDbContextFactory<SqliteDbContext>>();
        using (var context = factory.CreateDbContext())
        {
            // Telemetry from before the per-day index: the wizard adds its Database Upgrade step (DatabaseIndex).
            context.Devices.Add(new XdOneDevice("XD00099", "Old data", XdOneModels.XdOne));
            context.Telemetries.Add(new Telemetry { Serial = "XD00099", Timestamp = DateTime.UtcNow });
            await context.SaveChangesAsync();
        }
        string markup = await HomeDialogAsync("1.1.0", "Complete"); // DatabaseIndex done
        Assert.Contains("What's New in v1.1.0", markup);
        Assert.Contains("Database Upgrade", markup);
        Assert.DoesNotContain("Automatic Device Detection", markup);
        using var check = factory.CreateDbContext();
        Assert.Equal("XD00099", Assert.Single(check.TelemetryRecords).SerialNo);
    }

    [Fact]
    public async Task A_device_found_while_the_start_resets_connections_stays_connected()
    {
        await using var provider = Provider();
        using (var context = provider.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContext())
        {
            context.Devices.Add(new XdOneDevice("XD00098", "Bay", XdOneModels.XdOne));
            await context.SaveChangesAsync();
        }

        var deviceService = provider.GetRequiredService<IDeviceService>(); // starts marking every stored device disconnected
        await deviceService.UpdateAsync([new DeviceDiscoveryInfo(new("XD00098", XdOneModels.XdOne, "/dev/cu.usbmodemXD98", false), "Bay", "1.0.0", DateTime.Now, 80)]);
        await Task.Delay(1000); // the reset's last save
        provider.GetRequiredService<IAutomaticDeviceDiscoveryService>().Stop();

        Assert.True(deviceService.DeviceCache.Single(d => d.Serial == "XD00098").Connected);
        Assert.True((await deviceService.GetAllAsync()).Single(d => d.Serial == "XD00098").Connected);
    }

    // The providers MainLayout renders beside the page; returns the dialog provider.
    internal static IRenderedComponent<FluentDialogProvider> Providers(BunitContext bunit)
    {
        bunit.Render<FluentToastProvider>();
        bunit.Render<FluentTooltipProvider>();
        bunit.Render<FluentMessageBarProvider>();
        bunit.Render<FluentMenuProvider>();
        return bunit.Render<FluentDialogProvider>();
    }

    // Renders Home as the layout hosts it (with the providers) and returns the dialog it opens, once it shows `until`:
    // the markup FindComponent reads off the render tree then, as the provider's own Markup can still lag a render behind.
    private async Task<string> HomeDialogAsync(string version, string until)
    {
        await using var bunit = new BunitContext();
        Register(bunit.Services, _database, version);
        bunit.Services.Options.ValidateScopes = false; // as the app builds its provider
        bunit.JSInterop.Mode = JSRuntimeMode.Loose;
        await SettingsAsync(bunit.Services);
        var dialogs = Providers(bunit);
        bunit.Render<Home>();
        string markup = "";
        dialogs.WaitForAssertion(() => Assert.Contains(until, markup = dialogs.FindComponent<WhatsNewDialog>().Markup), TimeSpan.FromSeconds(15));
        return markup;
    }
}
