/*
 * Content page whose constructor only loads its XAML-defined layout.
 */
namespace BreatheLite.MauiBlazor;

public partial class MainPage : ContentPage
{
	public MainPage() => InitializeComponent();
}
