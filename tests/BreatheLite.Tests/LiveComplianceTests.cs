/*
 * Runs the live data screen and the compliance check runner against devices paired by
 * DevicePairTests. It checks device mode, the readings shown and the results stored by the
 * compliance check service. One test swaps the device's link for CommsTests.Link to feed a result
 * reply of the wrong length. ComplianceResultDecodingTests hands built replies straight to the
 * compliance check service, testing decoding for each model and each session token. Stored checks
 * come back newest first, as the cancellation test's order shows.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure;
using BreatheLite.Infrastructure.Interfaces;
using BreatheLite.Infrastructure.Repositories;
using BreatheLite.Razor.Components;
using BreatheLite.Razor.Templates;
using Bunit;
using System.Globalization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using XdOnePlusComms;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Extensions;
using XdOnePlusComms.Interfaces;
using XdOnePlusComms.Models;
using Xunit;

namespace BreatheLite.Tests;

// Live data and compliance checks on the Pairs.Changes devices (both change the device's state) and the
// Pairs.LowDust device, through the registrations MauiProgram makes. Run with HOME pointed at a temp folder.
[Collection("Devices")]
public class LiveComplianceTests : DevicePairTests
{
    [Fact]
    public async Task Live_data_on_the_chosen_device_shows_its_readings_and_stop_puts_back_the_previous_mode()
    {
        var device = (await PairDevicesAsync()).Last();
        // DataLog is set first, so that stopping live data has a known mode to restore.
        device.OperatingMode = OperatingMode.DataLog;
        Assert.True(await device.SetOperatingModeAsync());
        var cut = _bunit.Render<LiveData>();
        var select = cut.FindComponent<FluentSelect<XdOneDevice>>().Instance;
        var chosen = select.Items!.Single(d => d.Serial == device.Serial);
        await cut.InvokeAsync(() => select.SelectedOptionChanged.InvokeAsync(chosen));

        // The same first fluent-button is clicked again later as Stop.
        await cut.Find("fluent-button").ClickAsync(new MouseEventArgs()); // Start
        Assert.Equal(OperatingMode.Live, await device.GetOperatingModeAsync());
        var live = cut.FindComponents<ReadingTemplate>()[0].Instance;
        // The reading text starts with a number in the current culture. The test waits up to 10 s
        // for it to become positive.
        cut.WaitForAssertion(() => Assert.True(float.Parse(live.Reading.Split(' ')[0], CultureInfo.CurrentCulture) > 0, live.Reading), TimeSpan.FromSeconds(10));
        Assert.Equal($"{chosen.PmSize.GetDisplayName()} Live", live.Header);
        // LiveService's start message refreshes the list; the chosen device stays selected.
        Assert.Same(chosen, cut.FindComponent<FluentSelect<XdOneDevice>>().Instance.SelectedOption);
        Assert.NotEmpty(Services.GetRequiredService<IChartService>().LiveSeries.Y);

        await cut.Find("fluent-button").ClickAsync(new MouseEventArgs()); // Stop
        Assert.Equal(OperatingMode.DataLog, await device.GetOperatingModeAsync());
    }

    [Fact]
    public async Task Compliance_check_on_each_model_runs_to_the_device_result_which_is_stored()
    {
        var devices = await PairDevicesAsync();
        var runners = devices.Select(d => _bunit.Render<ComplianceCheckRunner>(p => p.Add(r => r.Device, d))).ToList();

        // All runners start at once, one for each paired device.
        await Task.WhenAll(runners.Select(r => r.InvokeAsync(r.Instance.Start)));

        foreach (var (device, runner) in devices.Zip(runners))
        {
            var result = runner.Instance.ComplianceCheck.Result;
            Assert.Contains(result, new[] { ComplianceCheckResult.Pass, ComplianceCheckResult.Failed });
            Assert.Contains(result == ComplianceCheckResult.Pass ? ">Pass<" : ">Failed<", runner.Markup);
            // Index 0 is the newest stored check.
            var stored = (await Services.GetRequiredService<IComplianceCheckService>().GetAsync(device.Serial))[0];
            Assert.Equal((result, runner.Instance.ComplianceCheck.PmSize), (stored.Result, stored.PmSize));
        }
    }

    [Fact]
    public async Task Compliance_check_on_a_low_dust_device_fails_and_is_stored_as_failed()
    {
        var device = Assert.Single(await PairDevicesAsync(Pairs.LowDust));
        var runner = _bunit.Render<ComplianceCheckRunner>(p => p.Add(r => r.Device, device));

        await runner.InvokeAsync(runner.Instance.Start);

        Assert.Equal(ComplianceCheckResult.Failed, runner.Instance.ComplianceCheck.Result);
        Assert.Contains(">Failed<", runner.Markup);
        Assert.Equal(ComplianceCheckResult.Failed, (await Services.GetRequiredService<IComplianceCheckService>().GetAsync(device.Serial))[0].Result);
    }

    [Fact]
    public async Task Compliance_check_whose_result_reply_cant_be_read_goes_back_to_the_start_view()
    {
        var link = new CommsTests.Link();
        link.Replies[(byte)Command.SetComplianceCheckMode] = new([[(byte)CommsStatus.Ack]]);
        // A 3-byte payload makes a 9-byte frame, which is neither the 64 bytes of an XD One nor
        // the 13 of an XD One Plus.
        link.Replies[(byte)Command.GetComplianceCheckResult] = new([[(byte)ComplianceCheckResult.Pass, 0, 0]]); // neither model's length
        var device = new XdOneDevice("XD00097", "Odd reply", XdOneModels.XdOne) { ComPort = link.PortName, Connected = true };
        // The Link registered last resolves as IComms, so the device's comms go to it.
        device.InitializeComms(new ServiceCollection().AddLogging().AddXdOnePlusComms().AddSingleton<IComms>(link).BuildServiceProvider());
        var runner = _bunit.Render<ComplianceCheckRunner>(p => p.Add(r => r.Device, device));

        await runner.InvokeAsync(runner.Instance.Start);

        Assert.Contains("Start Compliance Check", runner.Markup);
    }

    [Fact]
    public async Task Compliance_check_cancelled_aborts_on_the_device_and_a_later_start_runs()
    {
        var device = (await PairDevicesAsync()).First(d => d.Model == XdOneModels.XdOne);
        var runner = _bunit.Render<ComplianceCheckRunner>(p => p.Add(r => r.Device, device));

        // Start is not awaited here, so the cancel can run while the check is under way after a
        // 2.5 s delay.
        var first = runner.InvokeAsync(runner.Instance.Start);
        await Task.Delay(2500);
        await runner.InvokeAsync(runner.Instance.CancelAsync);
        await first;
        Assert.Equal(ComplianceCheckResult.AbortedByUser, runner.Instance.ComplianceCheck.Result);
        await runner.InvokeAsync(runner.Instance.Start);

        Assert.Contains(runner.Instance.ComplianceCheck.Result, new[] { ComplianceCheckResult.Pass, ComplianceCheckResult.Failed });
        var stored = await Services.GetRequiredService<IComplianceCheckService>().GetAsync(device.Serial);
        // Newest first: the completed run, then the aborted one.
        Assert.Equal([runner.Instance.ComplianceCheck.Result, ComplianceCheckResult.AbortedByUser], stored.Take(2).Select(c => c.Result));
    }
}

public class ComplianceResultDecodingTests
{
    // Result replies (frames): XD One 64 bytes, token@4 result@5 PM size float@6 tolerance@10 24 bins@14;
    // XD One Plus 13 bytes, token@4 result@5 PM size byte@6 tolerance@7.
    [Theory]
    [InlineData(XdOneModels.XdOne, false)]
    [InlineData(XdOneModels.XdOne, true)]
    [InlineData(XdOneModels.XdOnePlus, false)]
    [InlineData(XdOneModels.XdOnePlus, true)]
    public void Compliance_result_reply_of_each_model_decodes_only_for_the_token_sent(XdOneModels model, bool otherToken)
    {
        using var provider = new ServiceCollection().AddLogging().AddXdOnePlusComms().BuildServiceProvider();
        var service = provider.CreateScope().ServiceProvider.GetRequiredService<IXdOnePlusComplianceCheckService>();
        var command = service.CreateCommand(model, true);
        // The session token sits at index 9 of an XD One command and index 6 of an XD One Plus.
        // Adding 1 gives a token other than the one sent.
        byte token = (byte)(command[model == XdOneModels.XdOne ? 9 : 6] + (otherToken ? 1 : 0));
        // The length at index 1 is a placeholder, filled once the reply is complete. 0x24 is the
        // command byte.
        List<byte> reply = [0xAA, 0, 0x17, 0x24, token, (byte)ComplianceCheckResult.Failed];
        if (model == XdOneModels.XdOne)
        {
            // A PM size of 4.25 decodes to PM425, and -12.5 is the tolerance.
            reply.AddRange([.. BitConverter.GetBytes(4.25f), .. BitConverter.GetBytes(-12.5f)]);
            // The 24 bins are 0, 300 … 6900.
            for (ushort bin = 0; bin < 24; bin++) reply.AddRange(BitConverter.GetBytes((ushort)(bin * 300)));
        }
        else
        {
            reply.AddRange([(byte)PmSizes.PM10, .. BitConverter.GetBytes(-12.5f)]);
        }
        // The two checksum bytes are left zero, and the reply still decodes.
        reply.AddRange([0, 0]);
        // The bytes come to 6 + 8 + 48 + 2 = 64 for an XD One and 6 + 1 + 4 + 2 = 13 for an XD One
        // Plus, matching the layouts above.
        reply[1] = (byte)reply.Count;

        var check = service.GetComplianceCheck([.. reply])!;

        if (otherToken)
        {
            Assert.Equal(ComplianceCheckResult.InvalidSessionToken, check.Result);
            return;
        }
        Assert.Equal((ComplianceCheckResult.Failed, model == XdOneModels.XdOne ? PmSizes.PM425 : PmSizes.PM10, -12.5f),
            (check.Result, check.PmSize, check.Tolerance));
        // Only the XD One reply carries bins, so the XD One Plus result has none.
        Assert.Equal(model == XdOneModels.XdOne ? Enumerable.Range(0, 24).Select(b => (ushort)(b * 300)) : [], check.BinData);
    }
}
