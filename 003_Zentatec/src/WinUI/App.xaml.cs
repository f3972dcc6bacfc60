using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Runtime.InteropServices;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace Zentatec.WinUI
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : MauiWinUIApplication
    {

        // Define the GetActiveWindow method
        [DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            this.InitializeComponent();
        }

        protected override MauiApp CreateMauiApp()
        {
            return MauiProgram.CreateMauiApp();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            base.OnLaunched(args);
            // Assumes the MAUI app already has at least one window once base.OnLaunched returns;
            // indexing fails otherwise.
            var rootWindow = (Microsoft.Maui.IElement)Microsoft.Maui.MauiWinUIApplication.Current.Application.Windows[0];
            var handler = rootWindow.Handler;
            var platformWindow = handler.PlatformView;


            // GetActiveWindow returns the active window of the calling thread, or zero if it has
            // none. In that case no Closing handler is attached and the window closes without the
            // stop-work flow.
            var appWindow = GetActiveWindow();
            if (appWindow != nint.Zero)
            {
                var window = AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(appWindow));
                window.Closing += OnWindowClosing;
            }
        }

        private async void OnWindowClosing(AppWindow sender, AppWindowClosingEventArgs e)
        {
            var mainPage = Microsoft.Maui.Controls.Application.Current.MainPage;
            var currentPage = Microsoft.Maui.Controls.Shell.Current.CurrentPage;

            // On MainPage the close goes ahead at once, with no status recorded and no
            // confirmation.
            if (currentPage is MainPage)
            {
                e.Cancel = false;
                return;
            }
            // The close is held before the first await, since the window reads Cancel as soon as
            // this handler returns there.
            e.Cancel = true;

            // The timestamp is in whole seconds since the Unix epoch, in UTC, e.g. 1700000000.
            var unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var workStatus = WorkStatusLog.LogWorkStatus.STOP;
            BreakReason? breakReason = null;

            // The stop status is recorded before the user is asked, so it is sent even if they
            // then cancel.
            Response? dto = await WorkStatusUtility.RecordWorkStatusLogAsync(unixTimestamp, workStatus, breakReason);

            // The confirmation popup only appears when recording succeeded; on error the close
            // stays cancelled.
            if (!dto.IsError())
            {
                // The popup is pushed on the UI thread because the closing event is not guaranteed
                // to resume there after the await.
                await Microsoft.Maui.Controls.Device.InvokeOnMainThreadAsync(async () =>
                {
                    var popupConfirm = new Popupconfirm(
                        "If you close the application now, you will be logged out. Do you want to proceed?",
                        "Close the application",
                        "Yes, Close Application", "No, Cancel"
                    );

                    await currentPage.Navigation.PushModalAsync(popupConfirm);

                    var confirmed = await popupConfirm.GetUserResponseAsync();

                    if (!confirmed)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        await popupConfirm.ResponseLogut();
                        // Exits the process directly after logout instead of letting the close
                        // continue.
                        Environment.Exit(0);
                    }
                });
            }

        }
    }
}
