using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.UI.Windowing;
using WinRT.Interop;

namespace Zentatec.Platforms.Windows;

/// <summary>
/// Windows-specific checks of the first MAUI window's state and of whether this process owns the
/// foreground window.
/// </summary>
public class WindowsAppStateServices : IAppStateService
{
    // Windows API functions for minimized app check 
    [DllImport("user32.dll")]
    static extern bool IsIconic(IntPtr hWnd);

    // Windows API functions for app active check
    [DllImport("user32.dll")]
    static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    static extern int GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

    public bool IsAppMinimized()
    {
        var window = Microsoft.Maui.Controls.Application.Current?.Windows?.FirstOrDefault();
        var nativeWindow = window?.Handler?.PlatformView as Microsoft.UI.Xaml.Window;
        if (nativeWindow != null)
        {
            //Method1:
            var windowHandle = WindowNative.GetWindowHandle(nativeWindow);
            // IsIconic is checked first. The AppWindow presenter is a second source for the
            // minimized state.
            if(IsIconic(windowHandle))
            {
                return true;
            }
            
            //Method2: Using AppWindow to check if the window is minimized
            AppWindow appWindow = AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(windowHandle));
            // Only an OverlappedPresenter exposes a minimized state. Other presenters, or no
            // native window, report not minimized.
            if (appWindow != null && appWindow.Presenter is Microsoft.UI.Windowing.OverlappedPresenter presenter)
            {
                return presenter.State == Microsoft.UI.Windowing.OverlappedPresenterState.Minimized;
            }
        }
        return false;
    }
    
    public bool isAppActive()
    {        
        // get foreground window
        IntPtr handleWindow = GetForegroundWindow();
        
        // get process id from foreground window
        uint foregroundProcessId; 
        // The return value is ignored. Only the process id output is used.
        GetWindowThreadProcessId(handleWindow, out foregroundProcessId);
        
        // get current app process id
        int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
        
        // The process id 0, reported when there is no usable foreground window, is also counted as
        // active.
        if(processId == foregroundProcessId || foregroundProcessId == 0)
        {
            return true;
        }

        return false;
    }

}
