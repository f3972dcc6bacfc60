using System.Runtime.InteropServices;

namespace Zentatec
{
    /// <summary>
    /// Calls back once when the platform reports no user input for the idle time given. Where the
    /// platform reports no input (all but Windows), the last input is the moment Start() ran.
    /// </summary>
    public class IdleDetectionService
    {
        private readonly TimeSpan idleTime;
        private readonly Action callback;
        private Timer timer;
        private DateTime started;

        public IdleDetectionService(TimeSpan idleTime, Action callback)
        {
            this.idleTime = idleTime;
            this.callback = callback;
        }

        public void Start()
        {
            started = DateTime.UtcNow;
            timer = new Timer(Check, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        private void Check(object state)
        {
            if (DateTime.UtcNow - LastInputTime() < idleTime)
                return;
            timer.Dispose();
            Application.Current?.Dispatcher.Dispatch(callback);
        }

        private DateTime LastInputTime()
        {
#if WINDOWS
            var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
            if (GetLastInputInfo(ref info))
                return DateTime.UtcNow - TimeSpan.FromMilliseconds((uint)Environment.TickCount - info.dwTime);
#endif
            return started;
        }

#if WINDOWS
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
#endif
    }
}
