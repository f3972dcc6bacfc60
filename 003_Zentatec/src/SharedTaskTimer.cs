/*
 * Tracks working time for many tasks at once, each keyed by a task id string, with one
 * System.Timers.Timer per task firing every second. Time is kept by folding: whenever a tick, stop
 * or update runs, the span since the stored start time is added to the task's accumulated total,
 * and the start time is reset or removed. InitializeTimer must run before the other per-task
 * methods find a task; StartTimer and starttasker call it themselves. Labels registered through
 * DashboardUIElements are refreshed on the main thread with the hh:mm:ss total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Timer = System.Timers.Timer;
using Application = Microsoft.Maui.Controls.Application;

namespace Zentatec
{
    public static class SharedTaskTimer
    {
        
        public static event Action<string, TimeSpan> TimerTick;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the methods that change these
        /// dictionaries, and the tick, run one at a time (MethodImplOptions.Synchronized).
        /// </summary>
        public static readonly Dictionary<string, Timer> _taskTimers = new Dictionary<string, Timer>();
        private static readonly Dictionary<string, TimeSpan> _accumulatedTimes = new Dictionary<string, TimeSpan>(); // Track elapsed time per task
        /// <summary>
        /// Holds a start time only while a task counts. StopTimer and Stoptasker remove it, and
        /// OnTimerTick and UpdateElapsedTime skip tasks without one.
        /// </summary>
        private static readonly Dictionary<string, DateTime> _startTimes = new Dictionary<string, DateTime>();
        private static readonly Dictionary<string, Action<TimeSpan>> _taskElapsedCallbacks = new Dictionary<string, Action<TimeSpan>>();
        private static readonly Dictionary<string, Label> _taskLabels = new Dictionary<string, Label>(); // To track UI labels for tasks
        /// <summary>
        /// Set by every InitializeTimer call, so starttasker resumes whichever task was initialized
        /// last. While it is still empty, starttasker creates a timer under the empty key.
        /// </summary>
        private static string _lastTaskId=string.Empty;
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void InitializeTimer(string taskId)
        {
            _lastTaskId = taskId;
            // A repeated call for a known id keeps its timer and total; only the last-task id
            // changes.
            if (!_taskTimers.ContainsKey(taskId))
            {
                var timer = new Timer
                {
                    Interval = 1000 // 1 second
                };
                timer.Elapsed += (s, e) => OnTimerTick(taskId); // Pass task-specific Id
                _taskTimers[taskId] = timer;
                _accumulatedTimes[taskId] = TimeSpan.Zero;
                _startTimes[taskId] = DateTime.Now;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void StartTimer(string taskId)
        {
            // Stores the id under TASK_ID, where Stoptasker reads it back.
            StateStorage.Set<string>("TASK_ID", taskId);
            InitializeTimer(taskId); // Ensure timer is initialized
            // A run that resumes here counts from now, so the time it stood stopped is not added.
            if (!_taskTimers[taskId].Enabled)
            {
                _startTimes[taskId] = DateTime.Now;
                _taskTimers[taskId].Start();
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void StopTimer(string taskId)
        {
            if (_taskTimers.ContainsKey(taskId))
            {
                if (_taskTimers[taskId].Enabled)
                    _taskTimers[taskId].Stop();
                if (_startTimes.ContainsKey(taskId))
                {
                    // Example: started at 10:00:00 and ticked at 10:00:01 (1 s added, start
                    // reset), then stopped at 10:00:01.4, the total becomes 1.4 s.
                    _accumulatedTimes[taskId] += DateTime.Now - _startTimes[taskId];
                    _startTimes.Remove(taskId);
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Stoptasker()
        {
            // Acts on the task last passed to StartTimer, read back through StateStorage, not on
            // _lastTaskId.
            string taskId = StateStorage.GetCurrentState<string>("TASK_ID") ?? string.Empty; // Provide a default value if null
            if (string.IsNullOrEmpty(taskId))
            {
                Console.WriteLine("Task ID is null or empty. Cannot proceed.");
                return;
            }
            
            if (_taskTimers.ContainsKey(taskId))
            {
                var timer = _taskTimers[taskId];

                if (timer.Enabled)
                    timer.Stop();

                if (_startTimes.ContainsKey(taskId))
                {
                    _accumulatedTimes[taskId] += DateTime.Now - _startTimes[taskId];
                    _startTimes.Remove(taskId);
                }
            }

        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void starttasker()
        {
            // Resumes the last task id given to InitializeTimer. The Enabled check keeps a running
            // timer's start time from being reset.
            string taskId = _lastTaskId;
            InitializeTimer(taskId);
            if (!_taskTimers[taskId].Enabled)
            {
                _startTimes[taskId] = DateTime.Now;
                _taskTimers[taskId].Start();
            }
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void OnTimerTick(string taskId)
        {
            // The first fold runs only while the timer is enabled, and it refreshes the label only
            // when the main page is a Dashboard. The second fold then adds the small span since
            // that reset and refreshes the label on any page.
            if (_taskTimers.ContainsKey(taskId) && _taskTimers[taskId].Enabled && _startTimes.ContainsKey(taskId))
            {
                var elapsed = DateTime.Now - _startTimes[taskId];
                _accumulatedTimes[taskId] += elapsed;
                _startTimes[taskId] = DateTime.Now;
                UpdateTaskLabelUI(taskId);
            }
            // A tick that arrives after a stop finds no start time and adds nothing.
            if (_taskTimers.ContainsKey(taskId) && _startTimes.ContainsKey(taskId))
            {
                var elapsed = DateTime.Now - _startTimes[taskId];
                _accumulatedTimes[taskId] += elapsed;
                _startTimes[taskId] = DateTime.Now;

                var timerLabel = _taskLabels.ContainsKey(taskId) ? _taskLabels[taskId] : null;
                if (timerLabel != null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // hh is the hours part of the TimeSpan, 0 to 23, so whole days are not
                        // shown: 25 hours reads 01:00:00.
                        timerLabel.Text = _accumulatedTimes[taskId].ToString(@"hh\:mm\:ss");
                    });
                }
            }
        }

        public static void UpdateTaskLabelUI(string taskId)
        {
            // Labels are refreshed here only while the application's main page is a Dashboard.
            if (Application.Current.MainPage is Dashboard dashboardPage)
            {
                var timerLabel = _taskLabels.ContainsKey(taskId) ? _taskLabels[taskId] : null;
                if (timerLabel != null)
                {
                    // The lambda runs later on the main thread and reads _accumulatedTimes at that
                    // moment, outside the Synchronized lock.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        timerLabel.Text = _accumulatedTimes[taskId].ToString(@"hh\:mm\:ss");
                    });
                }
            }
        }
        /// <summary>
        /// A later call for the same id replaces the earlier callback. The callback runs only
        /// through InvokeTaskElapsedCallbacks.
        /// </summary>
        public static void RegisterTaskElapsedCallback(string taskId, Action<TimeSpan> callback)
        {
            _taskElapsedCallbacks[taskId] = callback;
        }
        /// <summary>
        /// Returns the folded total only. For a running task, time since the last fold is not
        /// included until a tick, a stop or UpdateElapsedTime.
        /// </summary>
        public static TimeSpan GetElapsedTime(string taskId)
        {
            return _accumulatedTimes.ContainsKey(taskId) ? _accumulatedTimes[taskId] : TimeSpan.Zero;
        }


        // Check if the timer is running for a specific task
        public static bool IsTimerRunning(string taskId)
        {
            return _taskTimers.ContainsKey(taskId) && _taskTimers[taskId].Enabled;
        }

        // Stop all running timers
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void StopAllTimers()
        {
            // Stops without folding, so the span since each task's last fold is not added and its
            // start time stays. A later StartTimer resets that start time.
            foreach (var timer in _taskTimers.Values)
            {
                timer.Stop();
            }
        }

        // Clear all timers
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void ClearAllTimers()
        {
            foreach (var timer in _taskTimers.Values)
            {
                timer.Stop();
                timer.Dispose();
            }
            // Labels and _lastTaskId are kept, so a later starttasker rebuilds a timer for the
            // last id with a zero total.
            _taskTimers.Clear();
            _accumulatedTimes.Clear();
            _startTimes.Clear();
            _taskElapsedCallbacks.Clear();
        }
        public static IEnumerable<string> GetAllTaskIds()
        {
            // Returns the dictionary's live key view, not a copy, so adding a task while it is
            // being enumerated throws InvalidOperationException.
            return _taskTimers.Keys;
        }
        public static DateTime? GetStartTime(string taskId)
        {
            return _startTimes.ContainsKey(taskId) ? _startTimes[taskId] : (DateTime?)null;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void UpdateElapsedTime(string taskId)
        {
            // Ensure the task exists in the dictionaries
            if (_taskTimers.ContainsKey(taskId) && _startTimes.ContainsKey(taskId))
            {
                var elapsed = DateTime.Now - _startTimes[taskId];
                _accumulatedTimes[taskId] += elapsed; // Accumulate the elapsed time
                _startTimes[taskId] = DateTime.Now; // Reset the start time
            }
        }

        public static void InvokeTaskElapsedCallbacks(string taskId)
        {
            // Ensure the callback exists for the given taskId
            if (_taskElapsedCallbacks.ContainsKey(taskId))
            {
                // The accumulated entry must exist, meaning InitializeTimer has run for this id,
                // or the indexer throws KeyNotFoundException.
                _taskElapsedCallbacks[taskId]?.Invoke(_accumulatedTimes[taskId]); // Trigger the callback
            }
        }
        public static Dictionary<string, Label> DashboardUIElements
        {
            get => _taskLabels;
            // Copies the entries into the existing dictionary instead of replacing it, so
            // references taken from the getter stay current. A null value is ignored.
            set
            {
                if (value != null)
                {
                    _taskLabels.Clear(); // Reset the labels
                    foreach (var kvp in value)
                    {
                        _taskLabels[kvp.Key] = kvp.Value; // Repopulate with updated data
                    }
                }
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void AddElapsedTime(string taskId, TimeSpan elapsedTime)
        {
            // Ids never initialized are ignored, so no entry is created here.
            if (_accumulatedTimes.ContainsKey(taskId))
            {
                _accumulatedTimes[taskId] += elapsedTime;
                UpdateTaskLabelUI(taskId); // Update the UI
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void PauseTimerOnNavigation(string taskId)
        {
            if (_taskTimers.ContainsKey(taskId))
            {
                // StopTimer folds the elapsed time and removes the start time, so the fold below
                // finds nothing more to add.
                StopTimer(taskId);
                if (_startTimes.ContainsKey(taskId))
                {
                    _accumulatedTimes[taskId] += DateTime.Now - _startTimes[taskId];
                    _startTimes.Remove(taskId);
                }
            }
            if (_taskTimers.ContainsKey(taskId) && _taskTimers[taskId].Enabled)
            {
                StopTimer(taskId);
            }

        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void ResumeTimerOnNavigation(string taskId)
        {
            if (_taskTimers.ContainsKey(taskId))
            {
                // Starts without checking Enabled, so if the timer is already running, this reset
                // drops the span since its last fold.
                _startTimes[taskId] = DateTime.Now;
                _taskTimers[taskId].Start();
            }
        }
        public static string GetCurrentTaskId()
        {
            // Picks the first running task in the dictionary's enumeration order, or null when
            // none runs.
            return GetAllTaskIds().FirstOrDefault(taskId => IsTimerRunning(taskId)); // Returns null if no task is running
        }


    }
}
