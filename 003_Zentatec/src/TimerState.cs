/*
 * Holds per-key accumulated times and start times in two public static dictionaries, separate from
 * those inside SharedTaskTimer.
 */
using System;
using System.Collections.Generic;
using Timer = System.Timers.Timer;

namespace Zentatec
{
    public static class TimerState
    {
        public static Dictionary<string, TimeSpan> AccumulatedTimes = new Dictionary<string, TimeSpan>();
        public static Dictionary<string, DateTime> StartTimes = new Dictionary<string, DateTime>();
    }
}
