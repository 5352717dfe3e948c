/*
 * Application root that loads its XAML and then hosts MainPage in a window titled BreatheLITE.
 */
namespace BreatheLite.MauiBlazor;

public partial class App : Application
{
	public App()        => InitializeComponent();

	protected override Window CreateWindow(IActivationState? activationState) => new(new MainPage()) { Title = "BreatheLITE" };
}
