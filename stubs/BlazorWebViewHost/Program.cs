// Stand-in for MAUI's BlazorWebView host (iOS / Mac Catalyst), which can't run here. It does the host's part only:
// the registrations of BreatheLite.MauiBlazor's MauiProgram.CreateMauiApp (same calls, same order, same Serilog file sink, same
// Database.Migrate), then BreatheLite.Razor.Routes rendered interactively on the server, without prerendering,
// as a WebView renders it. AddMauiBlazorWebView is what this program replaces. Listens on http://127.0.0.1:5000
// unless --urls says otherwise.
using BreatheLite.Core.Models;
using BreatheLite.Infrastructure;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Components.Tooltip;
using SelraBex;
using Serilog;
using Serilog.Events;
using XdOnePlusComms;

// MAUI's AppInfo.VersionString: BreatheLite.MauiBlazor's project sets no version; this is the one MainLayout's footer shows.
// `--AppVersion X` stands in for an installed newer build (the Welcome / What's New check compares it).
const string Version = "2.0.11";

try
{
    if (!Directory.Exists(MultiPlatform.FolderPath)) Directory.CreateDirectory(MultiPlatform.FolderPath);

    Log.Logger = new LoggerConfiguration()
        .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
        .Enrich.FromLogContext()
        .WriteTo.Async(a => a.File(MultiPlatform.LogFilePath, LogEventLevel.Information,
            "{Timestamp:HH:mm:ss.ffff} {Message:lj}{NewLine}{Exception}",
            fileSizeLimitBytes: 1024L * 1024 * 1024 /* 1 gigabyte */,
            rollingInterval: RollingInterval.Day,
            shared: false,
            retainedFileCountLimit: 3))
        .CreateLogger();

    var builder = WebApplication.CreateBuilder(args);
    string version = builder.Configuration["AppVersion"] ?? Version;
    if (builder.Configuration["urls"] is null) builder.WebHost.UseUrls("http://127.0.0.1:5000");
    builder.WebHost.UseStaticWebAssets(); // _content/... of BreatheLite.Razor and the packages, in any environment

    // in place of AddMauiBlazorWebView; a WebView's interop has no message size limit (the chart's PNG comes back as one string)
    builder.Services.AddRazorComponents().AddInteractiveServerComponents().AddHubOptions(o => o.MaximumReceiveMessageSize = null);

    builder.Services.AddFluentUIComponents();

    builder.Services.AddXdOnePlusComms();
    builder.Services.AddSelraBex();
    builder.Services.AddBreatheLiteInfrastructure(version);
    builder.Services.AddScoped<ITooltipService, TooltipService>();
    builder.Logging.AddSerilog(null, dispose: false);

    using (var dbContext = new SqliteDbContext())
    {
        dbContext.Database.Migrate();
        dbContext.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
    }

    Log.Logger.Information("App Type: BlazorWebView host stand-in - Version: {Version}", version);

    var app = builder.Build();
    app.UseAntiforgery();
    app.MapStaticAssets();
    app.MapRazorComponents<BlazorWebViewHost.App>()
        .AddInteractiveServerRenderMode()
        .AddAdditionalAssemblies(typeof(BreatheLite.Razor.Routes).Assembly); // its pages answer at their own routes
    app.Run();
}
catch (Exception ex)
{
    Log.Logger.Error(ex, "Program.cs");
    throw;
}
finally
{
    Log.CloseAndFlush();
}
