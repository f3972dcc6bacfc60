using System.Text.Json.Nodes;

namespace Program.Tests;

/// <summary>Background jobs (JOBS.md Z15-Z18) through HeadlessHost and the portal stand-in.</summary>
public class BackgroundJobTests
{
    [Fact]
    public void Z15_IdleShowsPopupRecordsBreakAndPausesTask()
    {
        var seed = JsonNode.Parse(Portal.DefaultSeed)!;
        seed["configuration"]!["appIdleTime"] = 1;
        using var portal = Portal.Start(seed.ToJsonString());
        using var client = Client.Start(portal);
        int at = client.SignIn("nimal@example.com", "Nimal@2024");
        portal.WaitQuiet();
        client.Send("tap miniplay.png");
        client.WaitFor("minipause.png", 20, at);
        client.WaitFor("Are you still actively working on the application?", 90, at);
        portal.WaitFor("work-status-log BREAK user=usr-1");
        portal.WaitFor("task-spent-time task=tsk-11");
    }

    [Fact]
    public void Z16_ShiftEndPromptYesNoAndNoAnswer()
    {
        // Every day's shift, and the company default, ended at midnight; a 5 s grace period.
        var seed = JsonNode.Parse(Portal.DefaultSeed)!;
        seed["configuration"]!["idleGracePeriod"] = 5;
        seed["company"]!["endShift"] = 0;
        var shifts = new JsonArray();
        foreach (string day in new[] { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" })
            shifts.Add(JsonNode.Parse($"{{\"shiftStart\":{{\"day\":\"{day}\",\"time\":30600}},\"shiftEnd\":{{\"day\":\"{day}\",\"time\":0}},\"minWorkHours\":8}}"));
        seed["users"]![0]!["workSchedule"]!["shifts"] = shifts;
        using var portal = Portal.Start(seed.ToJsonString());
        using var nimal = Client.Start(portal);
        using var ruwan = Client.Start(portal);
        int at = nimal.SignIn("nimal@example.com", "Nimal@2024");
        int ruwanAt = ruwan.SignIn("ruwan@example.com", "Ruwan@2024");
        const string prompt = "Your shift time has passed. Are you still working?";

        // Yes: the prompt closes and work goes on; it comes back after the check's cool-down.
        at = nimal.WaitFor(prompt, 40, at);
        nimal.Send("tap accept");
        at = nimal.WaitFor("=== Dashboard ===", 20, at);
        at = nimal.WaitFor(prompt, 60, at);
        Assert.DoesNotContain("STOP user=usr-1", portal.Output);

        // No: the shift ends; logged out, and the app ends.
        nimal.Send("tap decline");
        nimal.WaitFor("You have been logged out successfully.", 30, at);
        portal.WaitFor("work-status-log STOP user=usr-1");
        portal.WaitFor("logout user=usr-1");
        Assert.True(nimal.Exited(70));

        // No answer within 50 s: STOP recorded and the app ends.
        ruwan.WaitFor(prompt, 40, ruwanAt);
        portal.WaitFor("work-status-log STOP user=usr-3", 70);
        Assert.True(ruwan.Exited(20));
    }

    [Fact]
    public void Z17_ResumeSendsOnlineOverSocketAndShowsPendingPopup()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        using var client = Client.Start(portal);
        // A password reset leaves its success popup pending.
        client.WaitFor("=== MainPage");
        client.Send("tap Forgot password?");
        client.Send("type emailvalue ruwan@example.com");
        client.Send("tap Reset Password");
        client.WaitFor("Password reset successful!");
        client.Send("tap btnname");
        client.WaitFor("=== MainPage over ResetPassword");
        int at = client.SignIn("nimal@example.com", "Nimal@2024");

        client.Send("sleep");
        client.Send("resume");
        client.WaitFor("Password reset successful!", 20, at);
        portal.WaitFor("online-status user=usr-1 status=online via=socket");
    }

    [Fact]
    public void Z18_FirstRunCopiesShortcutScriptAndWritesMarker()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        string marker = Path.Combine(".local", "share", "DalmenixShortcutCreated.txt");
        string script = Path.Combine(".headlesshost", "cache", "CreateShortcut.ps1");
        using (var client = Client.Start(portal))
        {
            client.WaitFor("=== MainPage");
            string copied = Path.Combine(client.Home, script);
            SpinWait.SpinUntil(() => File.Exists(copied) && new FileInfo(copied).Length > 0, 10000);
            Assert.Equal(File.ReadAllText(Path.Combine(Repo.Root, "003_Zentatec", "src", "Resources", "Raw", "CreateShortcut.ps1")), File.ReadAllText(copied));
            Assert.Equal("true", File.ReadAllText(Path.Combine(client.Home, marker)));
        }

        // A shortcut on the desktop already: nothing is set up.
        string home = Client.NewProfile();
        Directory.CreateDirectory(Path.Combine(home, "Desktop"));
        File.WriteAllText(Path.Combine(home, "Desktop", "Dalmenix_3.0.1.lnk"), "");
        using (var client = Client.Start(portal, home))
        {
            client.WaitFor("=== MainPage");
            Assert.False(File.Exists(Path.Combine(home, marker)));
            Assert.False(File.Exists(Path.Combine(home, script)));
        }
    }
}
