using Zentatec;

namespace Program.Tests;

/// <summary>
/// Rule tests of 003's SharedTaskTimer, in-process: a stopped task stops counting, a task started
/// again after StopAllTimers does not count the stopped time, and a late tick after a stop is harmless.
/// Each test uses its own task ids, since the class is static.
/// </summary>
public class TaskTimerRuleTests
{
    [Fact]
    public void StoppedTaskStopsCounting()
    {
        SharedTaskTimer.StartTimer("rule-stop");
        Thread.Sleep(1300);
        SharedTaskTimer.StopTimer("rule-stop");
        Assert.False(SharedTaskTimer.IsTimerRunning("rule-stop"));
        TimeSpan paused = SharedTaskTimer.GetElapsedTime("rule-stop");
        Assert.True(paused >= TimeSpan.FromSeconds(1));
        Thread.Sleep(1500);
        Assert.Equal(paused, SharedTaskTimer.GetElapsedTime("rule-stop"));

        // Stoptasker stops the task that StartTimer stored.
        SharedTaskTimer.StartTimer("rule-stoptasker");
        Thread.Sleep(300);
        SharedTaskTimer.Stoptasker();
        Assert.False(SharedTaskTimer.IsTimerRunning("rule-stoptasker"));
        paused = SharedTaskTimer.GetElapsedTime("rule-stoptasker");
        Thread.Sleep(1500);
        Assert.Equal(paused, SharedTaskTimer.GetElapsedTime("rule-stoptasker"));

        // A tick that was already on its way when the task stopped adds nothing and does not throw.
        paused = SharedTaskTimer.GetElapsedTime("rule-stop");
        SharedTaskTimer.OnTimerTick("rule-stop");
        Assert.Equal(paused, SharedTaskTimer.GetElapsedTime("rule-stop"));
    }

    [Fact]
    public void StartAfterStopAllTimersDoesNotCountTheStoppedTime()
    {
        SharedTaskTimer.StartTimer("rule-all");
        Thread.Sleep(1300);
        SharedTaskTimer.StopAllTimers();
        TimeSpan before = SharedTaskTimer.GetElapsedTime("rule-all");
        Thread.Sleep(2500);
        SharedTaskTimer.StartTimer("rule-all");
        SharedTaskTimer.StopTimer("rule-all");
        Assert.True(SharedTaskTimer.GetElapsedTime("rule-all") - before < TimeSpan.FromSeconds(1));
    }
}
