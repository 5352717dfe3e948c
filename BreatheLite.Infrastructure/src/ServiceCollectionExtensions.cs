using BreatheLite.Core;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure;
using BreatheLite.Infrastructure.Interfaces;
using BreatheLite.Infrastructure.Repositories;
using BreatheLite.Infrastructure.Services;
using Easy.MessageHub;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BreatheLite.Infrastructure;

/// <summary>
/// Singletons share one instance for the whole app; scoped services get one instance per scope.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers data repositories, data services and domain services.
    /// </summary>
    /// <param name="services">Application services.</param>
    /// <param name="version">Current application version.</param>
    public static IServiceCollection AddBreatheLiteInfrastructure(this IServiceCollection services, string version)
    {
        // in-memory messaging
        services.AddSingleton<IMessageHub, MessageHub>();

        // live service
        services.AddSingleton<ILiveService, LiveService>();

        // device discovery
        services.AddSingleton<IAutomaticDeviceDiscoveryService, AutomaticDeviceDiscoveryService>();

        // app settings
        services.AddSingleton<IAppSettingsService, AppSettingsService>();

        // app notification
        services.AddSingleton<IAppNotificationService, AppNotificationService>();

        // firmware update
        services.AddSingleton<HttpClient>();
        services.AddSingleton<IFirmwareUpdateService, FirmwareUpdateService>();

        // video manager service
        services.AddSingleton<IVideoService, VideoService>();

        // device settings template service
        services.AddSingleton<IDeviceSettingsTemplateService, DeviceSettingsTemplateService>();

        // version tracking service (singleton - version doesn't change during runtime)
        services.AddSingleton<IVersionTrackingService>(sp => new VersionTrackingService(
            sp.GetRequiredService<IDbContextFactory<SqliteDbContext>>(), 
            sp.GetRequiredService<ILogger<VersionTrackingService>>(), 
            version));

        // embedded http server (singleton)
        services.AddSingleton<EmbeddedHttpServer>();

        // device service
        services.AddScoped<IDeviceService, DeviceService>();

        // telemetry service
        services.AddScoped<ITelemetryService, TelemetryService>();

        // telemetry record service
        services.AddScoped<ITelemetryRecordService, TelemetryRecordService>();

        // shift summary service
        services.AddScoped<IShiftSummaryService, ShiftSummaryService>();

        // alarm service
        services.AddScoped<IAlarmService, AlarmService>();

        // compliance check service
        services.AddScoped<IComplianceCheckService, ComplianceCheckService>();

        // device event service
        services.AddScoped<IDeviceEventService, DeviceEventService>();

        // audit service
        services.AddScoped<IAuditService, AuditService>();

        // excel service
        services.AddScoped<IExcelService, ExcelService>();

        // particle density service
        services.AddScoped<IParticleDensityService, ParticleDensityService>();

        // incab test service
        services.AddScoped<IInCabTestService, InCabTestService>();

        // chart annotation service
        services.AddScoped<IChartAnnotationService, ChartAnnotationService>();

        // csv service
        services.AddScoped<ICsvService, CsvService>();

        // chart service
        services.AddScoped<IChartService, ChartService>();

        // db context factory (singleton) - for services that need thread-safe DB access
        services.AddDbContextFactory<SqliteDbContext>(lifetime: ServiceLifetime.Singleton);

        return services;
    }
}
