using Microsoft.Extensions.DependencyInjection;

namespace SelraBex;

/// <summary>
/// Provides extension methods for registering SelraBex services with an IServiceCollection instance. This
/// allows for convenient dependency injection setup for applications that use the SelraBex library.
/// </summary>
/// <remarks>Use these extension methods to add all required SelraBex services to your application's
/// service container. This simplifies configuration by registering all necessary dependencies with a single method
/// call. All services are registered as singletons to ensure consistent state and resource usage throughout the
/// application's lifetime. If additional customization is required, consider registering individual services manually
/// instead.</remarks>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the required Selrabex services and related dependencies with the specified service
    /// collection.
    /// </summary>
    /// <param name="services">The service collection to which the Selrabex services will be added. Cannot be null.</param>
    /// <returns>The updated service collection containing the registered Selrabex services.</returns>
    public static IServiceCollection AddSelraBex(this IServiceCollection services)
    {
        // All services are singletons, so one client and one transport are shared by every
        // consumer of IBootloader.
        services.AddSingleton<Interfaces.IFileService, Services.FileService>();
        services.AddSingleton<Interfaces.ITdfuFileService, Services.TdfuFileService>();
        services.AddSingleton<Interfaces.ISerialNumberService, Services.SerialNumberService>();
        services.AddSingleton<Interfaces.IXdOneBootloaderProtocol, Services.XdOneBootloaderProtocol>();
        services.AddSingleton<Interfaces.ITransportService, Services.SerialPortTransportService>();
        services.AddSingleton<Interfaces.IXdOneBootloaderClient, Services.XdOneBootloaderClient>();
        // Bootloader depends on IXdOneBootloaderClient being registered as well; all of these must
        // stay registered together.
        services.AddSingleton<IBootloader, Bootloader>();

        return services;
    }
}
