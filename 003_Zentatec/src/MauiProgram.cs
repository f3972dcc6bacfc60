using Microsoft.Extensions.DependencyInjection;
using SkiaSharp.Views.Maui.Controls.Hosting;

namespace Zentatec
{
    public static class MauiProgram
    {
        private static IAppStateService appStateService;
        private static SleepModeService sleepModeService;

        // The window state comes from the platform's IAppStateService where one is registered
        // (Windows); elsewhere the app counts as shown and active.
        public static bool hasAppMinimized => appStateService?.IsAppMinimized() ?? false;
        public static bool hasAppActiveWindow => appStateService?.isAppActive() ?? true;

        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .UseSkiaSharp()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("Manrope-Regular.ttf", "Manrope");
                    fonts.AddFont("Manrope-Regular.ttf", "Manrope-Regular");
                    fonts.AddFont("Manrope-SemiBold.ttf", "Manrope-SemiBold");
                    fonts.AddFont("Manrope-Bold.ttf", "ManropeBold");
                });
#if WINDOWS
            builder.Services.AddSingleton<IAppStateService, Zentatec.Platforms.Windows.WindowsAppStateServices>();
#endif
            var app = builder.Build();
            appStateService = app.Services.GetService<IAppStateService>();
#if WINDOWS
            // Logs the user out when the system suspends.
            sleepModeService = new SleepModeService();
#endif
            return app;
        }
    }
}
