/*
 * Renders the app from its root component and drives the download dialog against the two Pairs.App
 * devices, then checks what was stored through the app's services. PairDevicesAsync waits for
 * discovery to report both devices and returns DeviceService's cached objects, which every later
 * call uses. The download test compares the counts in the dialog's notification with the rows each
 * service returns in µg/m³ and in mg/m³.
 */
using System.Text.RegularExpressions;
using BreatheLite.Core.Services;
using BreatheLite.Razor;
using BreatheLite.Razor.Dialogs;
using BreatheLite.Razor.Templates;
using Bunit;
using Easy.MessageHub;
using Jalmebex.Particulates.Enums;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using XdOnePlusComms.Enums;
using Xunit;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;

namespace BreatheLite.Tests;

// The start and the download, on the Pairs.App devices (a download takes their new records), through
// MauiProgram's registrations and the app's own components (bUnit). Run with HOME pointed at a temp folder.
[Collection("Devices")]
public class HomeTests : DevicePairTests
{
    /// <summary>
    /// Downloads take a device's new records, so this class keeps to its own pair and leaves the
    /// others' records alone.
    /// </summary>
    protected override string[] Pair => Pairs.App;

    [Fact]
    public async Task Start_shows_the_header_nav_and_footer_and_Home_a_card_for_each_device()
    {
        var devices = await PairDevicesAsync();

        var app = _bunit.Render<Routes>(); // the host's root component, at "/"

        Assert.Contains("BreatheLITE", app.Find("header").TextContent);
        // Exactly these two entries, in this order.
        Assert.Equal(["Home", "Help"], app.FindAll("nav .fluent-nav-text").Select(n => n.TextContent.Trim()));
        Assert.Contains("v2.0.11", app.Find("footer").TextContent);
        var cards = app.FindComponents<DeviceTemplate>();
        Assert.All(devices, device =>
        {
            // Assert.Single fails if a device has no card or more than one; cards are matched by
            // object identity, not by serial.
            var card = Assert.Single(cards, c => c.Instance.Device == device).Markup;
            Assert.Contains(device.Name, card);
            Assert.Contains($"img/{device.Model}.png", card);
        });
    }

    [Fact]
    public async Task Download_dialog_stores_what_each_device_sends_which_reads_back_in_ug_and_mg()
    {
        var devices = await PairDevicesAsync();
        // Runs from 30 days back to a day ahead, so records logged during the test still fall
        // inside the window.
        var (from, to) = (DateTime.Now.AddDays(-30), DateTime.Now.AddDays(1));
        var hub = Services.GetRequiredService<IMessageHub>();
        var dialogs = _bunit.Render<FluentDialogProvider>(); // as MainLayout holds it; the card opens the dialog there

        foreach (var device in devices)
        {
            // Reads the device's settings so that device.PmSize is set before the alarms are
            // compared with it.
            Assert.True(await device.GetDeviceSettingsAsync()); // its alarm PM size
            var received = new TaskCompletionSource();
            // Subscribing before the dialog opens means the DataReceived message cannot be missed.
            // TrySetResult ignores later messages, and the 60 s wait throws a TimeoutException if
            // none arrives.
            var subscription = hub.Subscribe<Message>(m => { if (m.MessageType == MessageType.DataReceived) received.TrySetResult(); });
            await dialogs.InvokeAsync(() => Services.GetRequiredService<IDialogService>().ShowDialogAsync<DataDownloadDialog>(device, new DialogParameters()));
            await received.Task.WaitAsync(TimeSpan.FromSeconds(60));
            hub.Unsubscribe(subscription);

            // The counts in the dialog's notification, against the rows stored.
            var notice = Assert.Single(Services.GetRequiredService<IAppNotificationService>().NotificationCache, n => n.Serial == device.Serial);
            Assert.Equal("Data Downloaded", notice.Title);
            // Turns "Label: number" pairs into a dictionary; labels may contain spaces. For
            // example, "Telemetry: 120, Shift Summaries: 3" gives Telemetry → 120 and "Shift
            // Summaries" → 3. A repeated label would throw.
            var counts = Regex.Matches(notice.Message, @"(\w[\w ]*): (\d+)").ToDictionary(m => m.Groups[1].Value, m => int.Parse(m.Groups[2].Value));
            Assert.All(counts.Values, c => Assert.True(c > 0, notice.Message));

            var telemetry = Services.GetRequiredService<ITelemetryService>();
            var ug = (await telemetry.GetAsync(device.Serial, from, to, Units.µg_m3))!;
            var mg = (await telemetry.GetAsync(device.Serial, from, to, Units.mg_m3))!;
            Assert.Equal(counts["Telemetry"], ug.Count);
            // Live values must rise strictly with particle size.
            Assert.All(ug, t => Assert.True(t.Pm1Live < t.Pm25Live && t.Pm25Live < t.Pm425Live && t.Pm425Live < t.Pm10Live));
            // Zip pairs rows by position, so both queries must return the same order. Each mg
            // value is the µg value divided by 1000, within 0.0001: for example, 1500 µg/m³
            // becomes 1.5 mg/m³.
            Assert.All(ug.Zip(mg), p => Assert.Equal(p.First.Pm10Twa / 1000, p.Second.Pm10Twa, 0.0001f));

            var alarmService = Services.GetRequiredService<IAlarmService>();
            var alarms = await alarmService.GetAsync(device.Serial, from, to, Units.µg_m3);
            var alarmsMg = await alarmService.GetAsync(device.Serial, from, to, Units.mg_m3);
            Assert.Equal(counts["Alarms"], alarms.Count);
            // The distinct alarm types must be exactly STEL and TWA.
            Assert.Equal([AlarmTypes.STEL, AlarmTypes.TWA], alarms.Select(a => a.AlarmType).Distinct().Order());
            Assert.All(alarms, a => Assert.True(a.Value > a.Threshold && a.Threshold > 0 && a.PmSize == device.PmSize, $"{a.Value} {a.Threshold} {a.PmSize}"));
            Assert.All(alarms.Zip(alarmsMg), p => Assert.Equal(p.First.Value / 1000, p.Second.Value, 0.0001f));

            Assert.Equal(counts["Events"], (await Services.GetRequiredService<IDeviceEventService>().GetAsync(device.Serial, from, to)).Count);

            // Shift summaries are checked only for the XD One Plus.
            if (device.Model == XdOneModels.XdOnePlus)
            {
                var summaries = Services.GetRequiredService<IShiftSummaryService>();
                var summariesUg = (await summaries.GetAsync(device.Serial, from, to, Units.µg_m3))!;
                var summariesMg = (await summaries.GetAsync(device.Serial, from, to, Units.mg_m3))!;
                Assert.Equal(counts["Shift Summaries"], summariesUg.Count);
                Assert.All(summariesUg.Zip(summariesMg), p => Assert.Equal(p.First.Pm10Twa / 1000, p.Second.Pm10Twa, 0.0001f));
            }
            await device.GetStatsAsync();
            Assert.InRange(device.TelemetryCount, 0u, 1u); // the download took the device's new records (one may be logged since)
        }
    }
}
