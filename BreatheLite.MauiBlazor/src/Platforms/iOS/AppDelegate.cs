/*
 * Registers the iOS app delegate, which builds the app through MauiProgram.
 */
using Foundation;

namespace BreatheLite.MauiBlazor;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
