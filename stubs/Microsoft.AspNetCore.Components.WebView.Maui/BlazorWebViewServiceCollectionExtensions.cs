// A stand-in for the unserved MAUI BlazorWebView package; it renders nothing.
namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>Registers the web view's services; this stand-in has none.</summary>
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) => services;
}
