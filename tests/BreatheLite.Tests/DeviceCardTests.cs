/*
 * Drives each card action and dialog through bUnit on the paired devices, then checks both the
 * rendered markup and the state left on the device object, in the device service or in the
 * notification cache. ShowAsync opens a dialog through IDialogService inside a fresh
 * FluentDialogProvider and finds it there. SettingsDialogAsync builds on ShowAsync and returns
 * only once the dialog has published Refresh. Card renders the menu and dialog providers before
 * the card and keeps the menu provider in _menus, so Card must run before MenuAsync. ConfirmAsync
 * answers Yes and then awaits the task MenuAsync handed back.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure;
using BreatheLite.Infrastructure.Repositories;
using BreatheLite.Razor.Dialogs;
using BreatheLite.Razor.Templates;
using Bunit;
using Easy.MessageHub;
using Jalmebex.Particulates.Enums;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Components.Tooltip;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using XdOnePlusComms;
using XdOnePlusComms.Enums;
using Xunit;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;

namespace BreatheLite.Tests;

// The device cards on Home: discovery, add by hand, connect / identify, the settings dialog, archive and clear,
// on the Pairs.Changes devices (settings are written and memory cleared), through MauiProgram's registrations
// and the screens' own components (bUnit). Run with HOME pointed at a temp folder.
[Collection("Devices")]
public class DeviceCardTests : DevicePairTests
{
    // A dialog as the app shows it: through IDialogService, inside the layout's FluentDialogProvider.
    private async Task<(IRenderedComponent<FluentDialogProvider>, IRenderedComponent<TDialog>)> ShowAsync<TDialog, TContent>(TContent content)
        where TDialog : Microsoft.AspNetCore.Components.IComponent, IDialogContentComponent<TContent>
    {
        var dialogs = _bunit.Render<FluentDialogProvider>();
        // The dialog renders inside this provider, so the next line can find it through the
        // provider rather than through the service.
        await dialogs.InvokeAsync(() => Services.GetRequiredService<IDialogService>().ShowDialogAsync<TDialog>(content!, new DialogParameters()));
        return (dialogs, dialogs.FindComponent<TDialog>());
    }

    // The settings dialog once it has read the device's settings (it then publishes Refresh).
    private async Task<IRenderedComponent<SettingsDialog>> SettingsDialogAsync(XdOneDevice device)
    {
        var read = new TaskCompletionSource();
        var hub = Services.GetRequiredService<IMessageHub>();
        // The subscription is made before the dialog opens, so a Refresh published while it opens
        // is still caught. TrySetResult lets any later Refresh pass without throwing.
        var subscription = hub.Subscribe<Message>(m => { if (m.MessageType == MessageType.Refresh) read.TrySetResult(); });
        var (_, dialog) = await ShowAsync<SettingsDialog, XdOneDevice>(device);
        // After 15 seconds with no Refresh this throws a TimeoutException, and the test fails.
        await read.Task.WaitAsync(TimeSpan.FromSeconds(15));
        // Unsubscribing keeps later Refresh messages in the same test from reaching this handler.
        hub.Unsubscribe(subscription);
        Assert.True(device.Connected);
        return dialog;
    }

    // A card as Devices renders it, with the layout's menu and dialog providers.
    private IRenderedComponent<DeviceTemplate> Card(XdOneDevice device, out IRenderedComponent<FluentDialogProvider> dialogs)
    {
        // Each call replaces _menus, so MenuAsync always looks in the provider rendered with the
        // latest card.
        _menus = _bunit.Render<FluentMenuProvider>();
        dialogs = _bunit.Render<FluentDialogProvider>();
        return _bunit.Render<DeviceTemplate>(p => p.Add(c => c.Device, device));
    }

    private IRenderedComponent<FluentMenuProvider>? _menus;

    // Opens the card's menu and clicks one item; the returned task ends when the item's handler does.
    private async Task<Task> MenuAsync(IRenderedComponent<DeviceTemplate> card, string item)
    {
        // The card's menu button carries the device serial as its id.
        await card.Find($"fluent-button#{card.Instance.Device!.Serial}").ClickAsync(new MouseEventArgs());
        var items = _menus!.FindAll("fluent-menu-item");
        // The click task is returned without being awaited, so the caller can answer a
        // confirmation while the handler is still waiting. Single throws unless exactly one item
        // has this trimmed text.
        return items.Single(m => m.TextContent.Trim() == item).ClickAsync(new MouseEventArgs());
    }

    private async Task ConfirmAsync(IRenderedComponent<FluentDialogProvider> dialogs, Task action)
    {
        dialogs.WaitForAssertion(() => Assert.Contains("Yes", dialogs.Markup), TimeSpan.FromSeconds(5));
        await dialogs.FindAll("fluent-button").Single(b => b.TextContent.Trim() == "Yes").ClickAsync(new MouseEventArgs());
        // The handler has ten seconds to finish once Yes is clicked.
        await action.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Discovery_gives_each_device_a_card_with_its_details_and_only_a_deadline_less_XD_One_is_due()
    {
        // The var pattern only splits the list into its first two devices. The assertion below
        // checks that the XD One comes first.
        var (xdOne, xdOnePlus) = (await PairDevicesAsync()) switch { var d => (d[0], d[1]) };

        foreach (var device in new[] { xdOne, xdOnePlus })
        {
            Assert.False(string.IsNullOrEmpty(device.Name));
            Assert.Matches(@"^\d+\.\d+\.\d+$", device.FirmwareVersion);
            Assert.InRange(device.BatteryLevel, (byte)1, (byte)100);
            var card = Card(device, out _);
            // The card's image is chosen by the device model.
            Assert.Contains($"img/{device.Model}.png", card.Markup);
        }
        Assert.Equal((XdOneModels.XdOne, XdOneModels.XdOnePlus), (xdOne.Model, xdOnePlus.Model));
        var due = Services.GetRequiredService<IDeviceService>().DueDevices;
        Assert.Contains(xdOne, due);
        Assert.DoesNotContain(xdOnePlus, due); // its deadline, read from the device, is far off
    }

    [Fact]
    public async Task Add_device_dialog_refuses_an_empty_or_existing_serial_and_saves_a_new_one_as_a_card()
    {
        var existing = (await PairDevicesAsync())[0].Serial;
        var deviceService = Services.GetRequiredService<IDeviceService>();
        var (dialogs, dialog) = await ShowAsync<AddDeviceDialog, string>(string.Empty);
        var serial = dialog.FindComponent<FluentTextField>().Instance;
        // Setting the field and clicking Save happen in one dispatcher call.
        Task SaveAsync(string? value) => dialog.InvokeAsync(async () =>
        {
            await serial.ValueChanged.InvokeAsync(value);
            await dialog.FindAll("fluent-button").Single(b => b.TextContent.Trim() == "Save").ClickAsync(new MouseEventArgs());
        });
        // Passing true also returns archived devices, as the archive test shows, so the count
        // covers every stored device.
        int stored = (await deviceService.GetAllAsync(true)).Count;

        await SaveAsync(null);
        // The serial is lower-cased, so it differs from a stored serial only in case and is still
        // refused.
        await SaveAsync(existing.ToLower());
        Assert.Equal(stored, (await deviceService.GetAllAsync(true)).Count);

        // For example, Next returning 42 gives "AD00042".
        string added = $"AD{Random.Shared.Next(100000):D5}";
        // The serial is entered lower-case, but the next line finds it by the upper-case form.
        await SaveAsync(added.ToLower());
        var device = Assert.Single(deviceService.DeviceCache, d => d.Serial == added);
        // A device added by hand is an XD One named after the model's display name and its serial,
        // and starts disconnected.
        Assert.Equal((XdOneModels.XdOne, $"{XdOneModels.XdOne.GetDisplayName()} - {added}", false), (device.Model, device.Name, device.Connected));
        Assert.Empty(dialogs.FindComponents<AddDeviceDialog>()); // closed
    }

    [Fact]
    public async Task Connect_from_the_card_pings_the_device_and_the_card_shows_it_connected_then_identify_is_acknowledged()
    {
        var device = (await PairDevicesAsync())[0];
        Services.GetRequiredService<IAppSettingsService>().AppSettings.AutoDetection = false; // Connect is offered only then
        // Forcing the device to disconnected makes the card start from the disabled image checked
        // below.
        device.Connected = false;
        var card = Card(device, out _);
        Assert.Contains("XdOneDisabled.png", card.Markup);

        // The outer await covers opening the menu and clicking Connect. The inner await waits for
        // the Connect handler itself.
        await await MenuAsync(card, "Connect");

        Assert.True(device.Connected);
        Assert.Contains("img/XdOne.png", card.Markup);
        Assert.True(device.BatteryLevel > 0); // the card's stats are read on connect
        // Passing no argument excludes archived devices. The stored record is marked connected as
        // well, not only this object.
        Assert.True((await Services.GetRequiredService<IDeviceService>().GetAllAsync()).Single(d => d.Serial == device.Serial).Connected);
        Assert.True(await device.IdentifyDeviceAsync()); // the simulated device prints "LED identify"
    }

    [Fact]
    public async Task Settings_dialog_switching_units_converts_the_thresholds_and_their_labels()
    {
        var device = (await PairDevicesAsync())[1];
        var dialog = await SettingsDialogAsync(device);
        Assert.Contains("TWA Threshold (μg/m³)", dialog.Markup);
        // Both thresholds are captured while the units are still µg/m³.
        var (stel, twa) = (device.StelThreshold, device.TwaThreshold);
        var units = dialog.FindComponent<FluentSelect<Units>>();

        await units.Find("fluent-option[value='mg/m³']").ClickAsync(new MouseEventArgs());

        // Both thresholds are divided by 1000, so a STEL of 5000 would read 5.
        Assert.Equal((Units.mg_m3, stel / 1000, twa / 1000), (device.Units, device.StelThreshold, device.TwaThreshold));
        Assert.Contains("TWA Threshold (mg/m³)", dialog.Markup);
        Assert.Contains("STEL Threshold (mg/m³)", dialog.Markup);
        await units.Find("fluent-option[value='μg/m³']").ClickAsync(new MouseEventArgs());
        Assert.Equal((Units.µg_m3, stel, twa), (device.Units, device.StelThreshold, device.TwaThreshold));
    }

    [Fact]
    public async Task Settings_dialog_refuses_a_bad_name_then_saves_to_the_device_which_holds_the_new_values()
    {
        var device = (await PairDevicesAsync())[0];
        var dialog = await SettingsDialogAsync(device);
        string original = device.Name;
        var name = dialog.FindComponent<FluentTextField>().Instance;
        var logRate = dialog.FindComponent<FluentNumberField<ushort>>().Instance;
        // The new rate always differs from the current one: 30 becomes 40, and any other rate
        // becomes 30.
        ushort newRate = (ushort)(device.LogRate == 30 ? 40 : 30);
        var thresholds = dialog.FindComponents<FluentNumberField<float>>(); // TWA, then STEL
        var (twa, stel) = (device.TwaThreshold, device.StelThreshold);
        // This second object on the same port starts with an empty name, so any name it holds
        // later was read from the device.
        var readBack = new XdOneDevice(device.Serial, "", device.Model) { ComPort = device.ComPort };
        readBack.InitializeComms(Services);
        Task SaveAsync(string value, float added = 0) => dialog.InvokeAsync(async () =>
        {
            await name.ValueChanged.InvokeAsync(value);
            await logRate.ValueChanged.InvokeAsync(newRate);
            // TWA is raised by half the STEL step: 250.5 becomes 125.25, as checked below.
            await thresholds[0].Instance.ValueChanged.InvokeAsync(twa + added / 2);
            await thresholds[1].Instance.ValueChanged.InvokeAsync(stel + added);
            await dialog.FindAll("fluent-button").Single(b => b.TextContent.Trim() == "Save").ClickAsync(new MouseEventArgs());
        });

        // The slash makes this name invalid, so the device keeps its original name.
        await SaveAsync("Bay/3");
        Assert.True(await readBack.GetDeviceSettingsAsync());
        Assert.Equal(original, readBack.Name);

        await SaveAsync("Bay 3", 250.5f);
        Assert.True(await readBack.GetDeviceSettingsAsync());
        Assert.Equal(("Bay 3", newRate, twa + 125.25f, stel + 250.5f), (readBack.Name, readBack.LogRate, readBack.TwaThreshold, readBack.StelThreshold));
        Assert.Equal("Bay 3", (await Services.GetRequiredService<IDeviceService>().GetAllAsync(true)).Single(d => d.Serial == device.Serial).Name);
        // This puts back the original name and thresholds; the log rate stays at newRate.
        await SaveAsync(original);
    }

    [Fact]
    public async Task Archive_from_the_card_keeps_the_device_stored_as_archived_and_notifies_its_serial()
    {
        var device = (await PairDevicesAsync())[1];
        var deviceService = Services.GetRequiredService<IDeviceService>();
        var card = Card(device, out var dialogs);

        // The task returned by MenuAsync ends only after the confirmation is answered and the
        // archive is done.
        await ConfirmAsync(dialogs, await MenuAsync(card, "Archive"));

        // Without the true argument, archived devices are left out.
        Assert.DoesNotContain(await deviceService.GetAllAsync(), d => d.Serial == device.Serial);
        Assert.True((await deviceService.GetAllAsync(true)).Single(d => d.Serial == device.Serial).Archived);
        // First returns the earliest "Device Archived" notification in the cache.
        var notification = Services.GetRequiredService<IAppNotificationService>().NotificationCache.First(n => n.Title == "Device Archived");
        Assert.Equal(device.Serial, notification.Serial);
    }

    [Fact]
    public async Task Clear_data_from_the_card_empties_the_device_memory_and_the_card_counts()
    {
        var device = (await PairDevicesAsync())[1];
        Assert.True(await device.GetDeviceSettingsAsync());
        // Reading the settings and writing them back leaves audit events, so the counts are above
        // zero before the clear.
        Assert.True(await device.SetDeviceSettingsAsync()); // each setting written leaves an audit event
        await device.GetStatsAsync();
        Assert.True(device.TotalCount > 0);
        var card = Card(device, out var dialogs);

        await ConfirmAsync(dialogs, await MenuAsync(card, "Clear Data"));

        // Summing the three counts checks all of them with one assertion.
        Assert.Equal(0u, device.AlarmCount + device.EventCount + device.ShiftSummaryCount);
        Assert.InRange(device.TelemetryCount, 0u, 1u); // a record may be logged since
    }
}
