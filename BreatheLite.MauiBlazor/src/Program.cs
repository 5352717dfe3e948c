using ObjCRuntime;
using UIKit;

namespace BreatheLite.MauiBlazor;

/// <summary>
/// Main hands control to UIKit, which creates the registered AppDelegate.
/// </summary>
public class Program
{
    // This is the main entry point of the application.
    private static void Main(string[] args)
    {
        // if you want to use a different Application Delegate class from "AppDelegate"
        // you can specify it here.
        UIApplication.Main(args, null, typeof(AppDelegate));
    }
}
