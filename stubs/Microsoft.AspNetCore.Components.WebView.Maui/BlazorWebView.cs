// A stand-in for the unserved MAUI BlazorWebView package; it renders nothing.
// Holds only what BreatheLite.MauiBlazor names: BlazorWebView (HostPage, RootComponents), RootComponent, AddMauiBlazorWebView.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>The view that would host the Blazor root components in a web view.</summary>
public class BlazorWebView : View
{
    /// <summary>Path of the host page, relative to the app (e.g. wwwroot/index.html).</summary>
    public string? HostPage { get; set; }

    /// <summary>The components rendered into the host page.</summary>
    public ObservableCollection<RootComponent> RootComponents { get; } = new();
}

/// <summary>A component type and the CSS selector of the element it renders into.</summary>
public class RootComponent
{
    public string? Selector { get; set; }

    public Type? ComponentType { get; set; }
}
