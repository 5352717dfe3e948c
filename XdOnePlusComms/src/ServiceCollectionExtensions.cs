using Microsoft.Extensions.DependencyInjection;
using XdOnePlusComms.Interfaces;
using XdOnePlusComms.Services;

namespace XdOnePlusComms;

/// <summary>
/// Provides extension methods for <see cref="IServiceCollection"/> to simplify
/// the registration of XD One Plus communication services and their dependencies.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers XD One Plus communication services and their dependencies into the dependency injection container.
    /// </summary>
    /// <remarks>This method registers low level serial communication, CRC calculation, command and telemetry services,
    /// event and alarm processing, overall feature coordination, and magic cookie support for XD One Plus devices. Call
    /// this method during application startup to enable all related communication features.</remarks>
    /// <param name="services">The service collection to which the XD One Plus communication services will be added.</param>
    /// <returns>The same instance of <see cref="IServiceCollection"/> with the XD One Plus communication services and their
    /// dependencies registered.</returns>
    public static IServiceCollection AddXdOnePlusComms(this IServiceCollection services)
    {
        // Explicitly register each service instead of using auto-discovery
        services.AddTransient<IXdOnePlusComms, XdOnePlusComms>();
        // Transient: each resolve of IComms creates its own SerialComms and SerialPort, so
        // services sharing one link must receive the same instance from a single owner.
        services.AddTransient<IComms, SerialComms>();
        services.AddTransient<ICrcService, CrcService>();
        services.AddTransient<IXdOnePlusCommandService, XdOnePlusCommandService>();
        services.AddTransient<IXdOnePlusTelemetryService, XdOnePlusTelemetryService>();
        services.AddTransient<IXdOnePlusEventService, XdOnePlusEventService>();
        services.AddTransient<IXdOnePlusAlarmService, XdOnePlusAlarmService>();
        services.AddTransient<IXdOnePlusSettingsService, XdOnePlusSettingsService>();
        services.AddTransient<IXdOnePlusDateTimeService, XdOnePlusDateTimeService>();
        services.AddTransient<IXdOnePlusShiftSummaryService, XdOnePlusShiftSummaryService>();
        // Scoped services are created once per scope, so resolving them from the root provider
        // keeps one instance for the provider's lifetime, while the transient services above are
        // new on every resolve.
        services.AddScoped<IMagicCookieService, MagicCookieService>();
        services.AddScoped<IXdOnePlusComplianceCheckService, XdOnePlusComplianceCheckService>();

        // Returned so the call can be chained with other registrations on the same collection.
        return services;
    }
}
