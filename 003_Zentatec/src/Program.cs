/*
 * Entry point: Main constructs this application and runs it with the command-line arguments.
 */
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace Zentatec;

class Program : MauiApplication
{
	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

	static void Main(string[] args)
	{
		var app = new Program();
		app.Run(args);
	}
}
