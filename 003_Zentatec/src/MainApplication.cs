/*
 * Android application class that builds the app through the shared MauiProgram.CreateMauiApp,
 * using the runtime's JNI handle constructor.
 */
using Android.App;
using Android.Runtime;

namespace Zentatec;

[Application]
public class MainApplication : MauiApplication
{
	public MainApplication(IntPtr handle, JniHandleOwnership ownership)
		: base(handle, ownership)
	{
	}

	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
