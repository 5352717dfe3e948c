using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Interfaces;
using BreatheLite.Infrastructure.Repositories;
using BreatheLite.Razor.Components;
using Bunit;
using Easy.MessageHub;
using ClosedXML.Excel;
using Jalmebex.Particulates.Enums;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using Plotly.Blazor.Traces;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;
using Xunit;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;

namespace BreatheLite.Tests;

// Data analysis and export on data stored through the services, as a download stores it (the download itself,
// device to database through the download dialog, is HomeTests').
// No device: each test keeps its own database file. Run with HOME pointed at a temp folder (exports go to
// $HOME/.BreatheLite/Data) and under stubs/with-device.sh, whose PATH holds the xdg-open stand-in.
public static class DataSeed
{
    // A day in the past, at noon UTC; readings every minute from there.
    public static readonly DateTime Noon = DateTime.UtcNow.Date.AddDays(-2).AddHours(12);

    public static XdOnePlusTelemetry Reading(int minute, float pm10) => new()
    {
        Timestamp = new DateTimeOffset(Noon.AddMinutes(minute), TimeSpan.Zero),
        Pm1Live = pm10 / 4, Pm25Live = pm10 / 2, Pm10Live = pm10, Pm10Stel = pm10 + 1, Pm10Twa = pm10 + 2, Tsp = (uint)pm10 * 10,
        Status = Status.OK
    };

    public static XdOnePlusDeviceEvent Alarm(int minute, EventType type, PmSizes pmSize, float value) => new()
    {
        Event = type,
        Timestamp = new DateTimeOffset(Noon.AddMinutes(minute), TimeSpan.Zero),
        Events = new() { [EventKeys.Threshold] = 1000f, [EventKeys.Value] = value, [EventKeys.PmSize] = (uint)pmSize, [EventKeys.Latitude] = 0f, [EventKeys.Longitude] = 0f }
    };

    public static ServiceProvider Provider(string database)
    {
        var provider = AppTests.Register(new ServiceCollection(), database, "1.0.0").BuildServiceProvider();
        using var context = provider.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContext();
        context.Database.Migrate();
        return provider;
    }

    // Minutes 0..4 at 100..500 µg/m³, plus one reading a minute before and one a minute after.
    public static async Task TelemetryAsync(IServiceProvider services, string serial) =>
        await services.GetRequiredService<ITelemetryService>().InsertAsync(serial, [Reading(-1, 9000), .. Enumerable.Range(0, 5).Select(m => Reading(m, 100 * (m + 1))), Reading(5, 9000)]);

    public static (DateTime From, DateTime To) Range => (Noon.ToLocalTime(), Noon.AddMinutes(4).ToLocalTime());
}

public class DataExportTests : IDisposable
{
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.db");

    public void Dispose() => File.Delete(_database);

    [Fact]
    public async Task Chart_series_for_a_range_hold_its_readings_in_the_chosen_units()
    {
        await using var services = DataSeed.Provider(_database);
        await DataSeed.TelemetryAsync(services, "DC00001");
        var device = new XdOneDevice("DC00001", "Chart", XdOneModels.XdOnePlus);
        var (from, to) = DataSeed.Range;

        var series = await services.GetRequiredService<IChartService>().CreateDataAnalysisTimeSeriesAsync(device, PmSizes.PM10, Units.mg_m3, from, to, false,
            ChartType.LINE, [ChartOptions.Live, ChartOptions.Stel, ChartOptions.Twa, ChartOptions.Wel, ChartOptions.MeasuredAverage, ChartOptions.MonitoringPeriodAverage], 0.25f);

        static float[] Y(Scatter s) => s.Y.Select(Convert.ToSingle).ToArray();
        Assert.Equal(["Chart PM 10", "Chart PM 10 STEL", "Chart PM 10 TWA"], series.Take(3).Select(s => s.Name));
        Assert.Equal(Enumerable.Range(0, 5).Select(m => from.AddMinutes(m)), series[0].X.Cast<DateTime>());
        Assert.Equal([0.1f, 0.2f, 0.3f, 0.4f, 0.5f], Y(series[0]));
        Assert.Equal([0.101f, 0.201f, 0.301f, 0.401f, 0.501f], Y(series[1]));
        Assert.Equal([0.102f, 0.202f, 0.302f, 0.402f, 0.502f], Y(series[2]));
        Assert.All(Y(series[3]), y => Assert.Equal(0.25f, y)); // WEL reference point
        Assert.Equal([0.1f, 0.15f, 0.2f, 0.25f, 0.3f], Y(series[4])); // measured (running) average
        Assert.All(Y(series[5]), y => Assert.Equal(0.3f, y, 0.0001f)); // monitoring period average
        Assert.Equal(6, series.Count); // an XD One Plus has no video markers
    }

    [Fact]
    public async Task Csv_export_writes_one_row_per_reading_in_range_and_hands_the_file_to_xdg_open()
    {
        await using var services = DataSeed.Provider(_database);
        await DataSeed.TelemetryAsync(services, "DV00001");
        var device = new XdOneDevice("DV00001", $"Csv {Guid.NewGuid():N}", XdOneModels.XdOnePlus) { StelThreshold = 5000, TwaThreshold = 500 };
        var (from, to) = DataSeed.Range;
        var csv = services.GetRequiredService<ICsvService>();

        Assert.True(await csv.ExportAsync(device, PmSizes.PM25, Units.µg_m3, from, to));
        var lines = File.ReadAllLines(Newest($"{device.Name} - *.csv"));
        Assert.Equal($"Timestamp;PM 2.5;STEL;TWA;STEL Threshold;5000;TWA Threshold;500;Device Name;{device.Name};Units;μg/m³", lines[0]);
        Assert.Equal($"{from:yyyy-MM-dd HH:mm:ss};50;0;0", lines[1]);
        Assert.Equal(6, lines.Length);
        string opened = Path.Combine(MultiPlatform.FolderPath, "xdg-open.log"), file = Newest($"{device.Name} - *.csv");
        for (int i = 0; i < 50 && !(File.Exists(opened) && File.ReadAllLines(opened).Contains(file)); i++) await Task.Delay(100); // xdg-open runs on its own
        Assert.Contains(file, File.ReadAllLines(opened));

        // TSP has no STEL or TWA: its rows hold X in those two columns. In mg/m³ the thresholds are in mg/m³ too.
        await Task.Delay(1100); // the file name is to the second
        Assert.True(await csv.ExportAsync(device, PmSizes.TSP, Units.mg_m3, from, to));
        lines = File.ReadAllLines(Newest($"{device.Name} - *.csv"));
        Assert.StartsWith($"Timestamp;TSP (Counts);STEL;TWA;STEL Threshold;5;TWA Threshold;{0.5f};", lines[0]);
        Assert.Equal($"{from.AddMinutes(4):yyyy-MM-dd HH:mm:ss};5000;X;X", lines[5]);
    }

    [Fact]
    public async Task Excel_export_has_a_sheet_per_device_with_readings_and_thresholds_in_the_chosen_units()
    {
        await using var services = DataSeed.Provider(_database);
        await DataSeed.TelemetryAsync(services, "DX00001");
        await DataSeed.TelemetryAsync(services, "DX00002");
        string tag = Guid.NewGuid().ToString("N")[..8];
        XdOneDevice ug = new("DX00001", $"Ug {tag}", XdOneModels.XdOne) { Units = Units.µg_m3, StelThreshold = 5000, TwaThreshold = 500 };
        XdOneDevice mg = new("DX00002", $"Mg {tag}", XdOneModels.XdOnePlus) { Units = Units.mg_m3, StelThreshold = 5, TwaThreshold = 0.5f };
        var (from, to) = DataSeed.Range;

        Assert.True(await services.GetRequiredService<IExcelService>().ExportAsync([ug, mg], from, to, Units.mg_m3));

        using var workbook = new XLWorkbook(Newest($"Ug {tag}Mg {tag} - *.xlsx"));
        Assert.Equal([ug.Name, mg.Name], workbook.Worksheets.Select(w => w.Name));
        foreach (var sheet in workbook.Worksheets)
        {
            Assert.Equal("mg/m³", sheet.Cell(1, 4).GetString());
            Assert.Equal("PM 10.0 Live", sheet.Cell(2, 11).GetString());
            Assert.Equal(7, sheet.LastRowUsed()!.RowNumber()); // two header rows, five readings
            Assert.Equal(from, sheet.Cell(3, 1).GetDateTime(), TimeSpan.FromSeconds(1));
            Assert.Equal(0.5, sheet.Cell(7, 11).GetDouble(), 4);
            Assert.Equal(5, sheet.Cell(3, 14).GetDouble(), 4); // STEL threshold: 5000 µg/m³ on the first device
            Assert.Equal(0.5, sheet.Cell(3, 15).GetDouble(), 4);
        }
        Assert.Equal("TSP (Counts)", workbook.Worksheet(mg.Name).Cell(2, 16).GetString());
        Assert.True(workbook.Worksheet(ug.Name).Cell(2, 16).IsEmpty());

        // Two devices may share a name: each still gets a sheet of its own.
        XdOneDevice twin = new("DX00002", ug.Name, XdOneModels.XdOnePlus);
        Assert.True(await services.GetRequiredService<IExcelService>().ExportAsync([ug, twin], from, to, Units.mg_m3));
        using var twins = new XLWorkbook(Newest($"Ug {tag}Ug {tag} - *.xlsx"));
        Assert.Equal([ug.Name, ug.Name + " (2)"], twins.Worksheets.Select(w => w.Name));
    }

    private static string Newest(string pattern) =>
        new DirectoryInfo(MultiPlatform.DataFilePath).GetFiles(pattern).OrderBy(f => f.LastWriteTimeUtc).Last().FullName;
}

// The Data Analysis screen as Home holds it: its tabs after "View Chart". It loads the app settings, which
// start discovery: that is stopped before its first tick, and runs one at a time with the other settings users.
[Collection("App")]
public class DataAnalysisTests : IDisposable
{
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.db");

    public void Dispose() => File.Delete(_database);

    [Fact]
    public async Task After_a_first_download_view_chart_in_simple_mode_fills_the_tabs_for_the_device_shown_and_the_day_picked()
    {
        await using var bunit = new BunitContext();
        AppTests.Register(bunit.Services, _database, "1.0.0");
        bunit.Services.Options.ValidateScopes = false; // as the app builds its provider
        bunit.JSInterop.Mode = JSRuntimeMode.Loose;
        var factory = bunit.Services.GetRequiredService<IDbContextFactory<SqliteDbContext>>();
        using var context = factory.CreateDbContext();
        context.Database.Migrate();
        var settings = bunit.Services.GetRequiredService<IAppSettingsService>();
        // settings.json is one per HOME: a class that starts the app at the same moment may be writing it.
        for (int i = 0; ; i++) { try { await settings.GetSettingsAsync(); break; } catch (System.Text.Json.JsonException) when (i < 20) { await Task.Delay(100); } }
        bunit.Services.GetRequiredService<IAutomaticDeviceDiscoveryService>().Stop();
        settings.AppSettings.AdvancedAnalysisMode = false;
        // First start: the screen opens before any device is known.
        var menus = bunit.Render<FluentMenuProvider>(); // as MainLayout holds it: the Actions menu shows there
        var screen = bunit.Render<DataAnalysis>();

        // Three devices are found and two have their data downloaded; the download dialog then publishes DataReceived.
        context.Devices.AddRange(new XdOneDevice("DA00001", "Alpha", XdOneModels.XdOnePlus), new XdOneDevice("DA00002", "Beta", XdOneModels.XdOne),
            new XdOneDevice("DA00003", "Gamma", XdOneModels.XdOne)); // Gamma has no records
        await context.SaveChangesAsync();
        foreach (var serial in new[] { "DA00001", "DA00002" })
        {
            await DataSeed.TelemetryAsync(bunit.Services, serial);
            await bunit.Services.GetRequiredService<IAlarmService>().InsertAsync([
                DataSeed.Alarm(1, EventType.ThresholdAlarmDetected, PmSizes.PM10, 1500),
                DataSeed.Alarm(2, EventType.FlowAlarmCreated, PmSizes.PM10, 1200),
                DataSeed.Alarm(3, EventType.ThresholdAlarmDetected, PmSizes.PM25, 1100),
                DataSeed.Alarm(60 * 24, EventType.ThresholdAlarmDetected, PmSizes.PM10, 1300)], serial); // the next day
            await bunit.Services.GetRequiredService<IDeviceEventService>().InsertAsync([
                new() { Event = EventType.Audit, Timestamp = new DateTimeOffset(DataSeed.Noon, TimeSpan.Zero) },
                new() { Event = EventType.Audit, Timestamp = new DateTimeOffset(DataSeed.Noon.AddDays(-1), TimeSpan.Zero) }], serial);
            await bunit.Services.GetRequiredService<IShiftSummaryService>().InsertAsync(serial, [new XdOnePlusShiftSummary
            {
                StartTime = new DateTimeOffset(DataSeed.Noon, TimeSpan.Zero), EndTime = new DateTimeOffset(DataSeed.Noon.AddHours(1), TimeSpan.Zero),
                Pm10Stel = 2000, Pm10Twa = 700
            }]);
        }
        bunit.Services.GetRequiredService<IMessageHub>().Publish(new Message(MessageType.DataReceived));

        // The first device is shown selected; the user picks the day (a day with data), PM 10 and mg/m³.
        screen.WaitForAssertion(() => Assert.Contains("Alpha", screen.FindComponent<FluentSelect<XdOneDevice>>().Markup));
        await screen.InvokeAsync(() => screen.FindComponent<FluentDatePicker>().Instance.ValueChanged.InvokeAsync(DataSeed.Noon.ToLocalTime().Date));
        await screen.InvokeAsync(() => screen.FindComponent<FluentSelect<PmSizes>>().Instance.SelectedOptionChanged.InvokeAsync(PmSizes.PM10));
        await screen.InvokeAsync(() => screen.FindComponent<FluentSelect<Units>>().Instance.SelectedOptionChanged.InvokeAsync(Units.mg_m3));

        await screen.Find("#DataAnalysisOptionsButton").ClickAsync(new()); // Actions
        await menus.FindAll("fluent-menu-item").Single(m => m.TextContent.Contains("View Chart")).ClickAsync(new());

        screen.WaitForAssertion(() => Assert.Equal(2, screen.FindComponent<DeviceAlarms>().Instance.AlarmCount));
        var alarms = screen.FindComponent<DeviceAlarms>().Markup;
        Assert.Contains("1.5", alarms); // 1500 µg/m³ in mg/m³
        Assert.Contains("1.2", alarms);
        Assert.DoesNotContain("Beta", alarms);
        Assert.Equal(1, screen.FindComponent<DeviceEvents>().Instance.EventCount);
        Assert.Equal(1, screen.FindComponent<ShiftSummaries>().Instance.ShiftSummaryCount);
        Assert.Contains("STEL (mg/m³)", screen.FindComponent<ShiftSummaries>().Markup);
        Assert.Contains(">2<", screen.FindComponent<ShiftSummaries>().Markup.Replace(" ", ""));
        // The tab badges show those counts, beside the tabs' own labels.
        var tabs = screen.FindAll("fluent-tab").Select(t => t.TextContent.Replace("\n", " ").Trim()).ToList();
        Assert.Contains(tabs, t => t.StartsWith("Alarms") && t.EndsWith("2"));
        Assert.Contains(tabs, t => t.StartsWith("Events") && t.EndsWith("1"));
        Assert.Contains(tabs, t => t.StartsWith("Shift Summaries") && t.EndsWith("1"));
        // Switched to a device with no records, the day picked before can no longer be picked.
        var select = screen.FindComponent<FluentSelect<XdOneDevice>>().Instance;
        var gamma = select.Items!.Single(d => d.Serial == "DA00003");
        await screen.InvokeAsync(() => select.SelectedOptionChanged.InvokeAsync(gamma));
        await screen.InvokeAsync(() => select.ValueChanged.InvokeAsync(gamma.Name));
        Assert.True(screen.FindComponent<FluentDatePicker>().Instance.DisabledDateFunc!(DataSeed.Noon.ToLocalTime().Date));

        // Advanced mode, once saved, shows the device search and a date range; a range of one day takes the whole day.
        var beta = (await bunit.Services.GetRequiredService<IDeviceService>().GetAllAsync(true)).Single(d => d.Serial == "DA00002");
        settings.AppSettings.AdvancedAnalysisMode = true;
        bunit.Services.GetRequiredService<IMessageHub>().Publish(new Message(MessageType.RefreshSettings));
        screen.WaitForAssertion(() => screen.FindComponent<FluentAutocomplete<XdOneDevice>>());
        await screen.InvokeAsync(() => screen.FindComponent<FluentAutocomplete<XdOneDevice>>().Instance.SelectedOptionsChanged.InvokeAsync([beta]));
        foreach (var picker in screen.FindComponents<FluentDatePicker>()) // Start Date, End Date
        {
            await screen.InvokeAsync(() => picker.Instance.ValueChanged.InvokeAsync(DataSeed.Noon.ToLocalTime().Date));
        }
        await screen.Find("#DataAnalysisOptionsButton").ClickAsync(new());
        await menus.FindAll("fluent-menu-item").Single(m => m.TextContent.Contains("View Chart")).ClickAsync(new());
        screen.WaitForAssertion(() => Assert.Contains("Beta", screen.FindComponent<DeviceAlarms>().Markup));
        Assert.Equal(2, screen.FindComponent<DeviceAlarms>().Instance.AlarmCount);

        // New data while the database can't be read is shown as an error; the app goes on.
        SqliteConnection.ClearAllPools();
        File.Delete(_database);
        bunit.Services.GetRequiredService<IMessageHub>().Publish(new Message(MessageType.DataReceived));
    }
}
