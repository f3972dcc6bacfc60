/*
 * Apple-platform app delegate that builds the app through the shared MauiProgram.CreateMauiApp.
 */
using Foundation;

namespace Zentatec;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
