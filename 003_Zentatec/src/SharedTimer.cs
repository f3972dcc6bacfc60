using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using System;
using System.Linq;
using Application = Microsoft.Maui.Controls.Application;

namespace Zentatec
{
    /// <summary>
    /// A single shift timer that counts by adding one second per tick instead of reading the clock,
    /// so a late or dropped tick makes the total fall behind real time.
    /// </summary>
    public static class SharedTimer
    {
        public static event Action<TimeSpan> TimerTick; // Existing event for timer ticks
        public static event Action<bool> TimerStateChanged; // New event for timer state changes

        private static IDispatcherTimer timer;
        private static TimeSpan elapsedTime;
        private static bool isTimerRunning;

        static SharedTimer()
        {
            elapsedTime = TimeSpan.Zero;
            // Needs Application.Current to exist when any member is first used, because the static
            // constructor creates the timer from its dispatcher.
            timer = Application.Current.Dispatcher.CreateTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += OnTimerTick;
        }

        private static void OnTimerTick(object sender, EventArgs e)
        {
            elapsedTime = elapsedTime.Add(TimeSpan.FromSeconds(1));
            TimerTick?.Invoke(elapsedTime); // Existing timer tick event
        }

        // Starting the timer and closing modal page if necessary
        public static async void StartTimer()
        {
            // Calling this while the timer is running does nothing and raises no event.
            if (!isTimerRunning)
            {
                if (Application.Current.MainPage.Navigation.ModalStack.Any())
                {
                    var modalPage = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

                    // An open inactivity popup is closed before counting resumes.
                    if (modalPage is inactivepagepopup popup && popup._isPopupDisplayed)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await popup.Close();
                        });
                    }
                }
                timer.Start();
                // The flag is set only after the await, so a second call made while the popup is
                // closing can also pass the check above.
                isTimerRunning = true;
                TimerStateChanged?.Invoke(true); // Notify that the timer has started
            }
        }

        // Stopping the timer
        public static void StopTimer()
        {
            if (isTimerRunning)
            {
                timer.Stop();
                isTimerRunning = false;
                TimerStateChanged?.Invoke(false); // Notify that the timer has stopped
            }
        }

        // Resetting the timer
        public static void ResetTimer()
        {
            // Stops first so that no tick can add a second after the reset.
            StopTimer();
            elapsedTime = TimeSpan.Zero;
            // Raises a tick with zero so listeners show the reset.
            TimerTick?.Invoke(elapsedTime);
        }



        // Properties for querying the state of the timer
        public static TimeSpan ElapsedTime => elapsedTime;
        public static bool IsRunning => isTimerRunning;

    }
}
