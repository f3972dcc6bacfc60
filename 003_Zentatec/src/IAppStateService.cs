/*
 * Declares a window-activity callback type and an app minimized/active query interface.
 */
namespace Zentatec
{
    public delegate void SocketActiveWindowEventHandler(bool value);

    public interface IAppStateService
    {
        bool IsAppMinimized();
        bool isAppActive();
    }
}
