/*
 * Builds the MAUI app once at startup. It ensures the app folder exists, sets up Serilog file
 * logging, registers the Blazor WebView, Fluent UI, device and infrastructure services, applies
 * SQLite migrations, and logs environment details. The static logger is assigned first, so the
 * catch block can record any later startup failure, flush it, and rethrow.
 */
using System.Runtime.InteropServices;
using BreatheLite.Core.Models;
using BreatheLite.Infrastructure;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Components.Tooltip;
using Serilog;
using Serilog.Events;
using SelraBex;
using XdOnePlusComms;

namespace BreatheLite.MauiBlazor;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        try
        {
            // Creates the app folder when it is absent, before the logger and database are set up.
            if (!Directory.Exists(MultiPlatform.FolderPath)) Directory.CreateDirectory(MultiPlatform.FolderPath);

            // Microsoft sources are raised to Warning, and the file keeps Information and above,
            // written on a background thread. Files roll daily, with each capped at 1 GiB and only
            // 3 retained.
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

            var builder = MauiApp.CreateBuilder(true);
            builder
                .UseMauiApp<App>()
                .ConfigureFonts(fonts => fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular"));

            builder.Services.AddMauiBlazorWebView();

            builder.Services.AddFluentUIComponents();

            builder.Services.AddXdOnePlusComms();
            builder.Services.AddSelraBex();
            builder.Services.AddBreatheLiteInfrastructure(AppInfo.VersionString);
            builder.Services.AddScoped<ITooltipService, TooltipService>(); // register fluentui tooltip service
            // With dispose: false, the logging provider leaves the static Serilog logger
            // undisposed.
            builder.Logging.AddSerilog(null, dispose: false);

            // Initialize SQL
            using var dbContext = new SqliteDbContext();
            // Applies pending EF Core migrations synchronously before the app is built, and the
            // context is disposed when the method returns.
            dbContext.Database.Migrate();
            dbContext.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;

            Log.Logger.Information("App Type: App Store - Version: {Version} - OS: {OperatingSystem} - Architecture: {Arch} - Computer Name: {ComputerName} - Timezone: {Timezone} - TimeZone Offset: {TimezoneOffset}", AppInfo.Current.Version.ToString(), RuntimeInformation.OSDescription, RuntimeInformation.ProcessArchitecture, Environment.MachineName, TimeZoneInfo.Local.StandardName, TimeZoneInfo.Local.GetUtcOffset(DateTime.Now));
            return builder.Build();
        }
        catch (Exception ex)
        {
            // Flushes the asynchronous file sink before rethrowing, so the failure is written out
            // even if startup ends here.
            Log.Logger.Error(ex, "Program.cs");
            Log.CloseAndFlush();
            throw;
        }
    }
}
