namespace Program.Tests;

/// <summary>The shared confirm popup's answers on the Dashboard (JOBS.md Z8, Z13) through HeadlessHost and the portal stand-in.</summary>
public class ConfirmPopupJobTests
{
    [Fact]
    public void Z8_Z13_ConfirmAnswersReachTheirCallers()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        using var client = Client.Start(portal);
        int at = client.SignIn("nimal@example.com", "Nimal@2024");
        client.WaitFor("Landing page layout", 30, at);
        portal.WaitQuiet();

        // Z8: declining the mark-as-completed confirm lets the Dashboard go on to reload its projects.
        client.Send("tap tick.png");
        at = client.WaitFor("Are you sure to mark this task as completed?", 20, at);
        int mark = portal.Output.Length;
        client.Send("tap Cancel");
        portal.WaitFor("GET /api/users/usr-1/projects 200", 20, mark);
        Assert.DoesNotContain("hasCompleted=true", portal.Output);
        at = client.WaitFor("=== Dashboard ===", 20, at);

        // Z13: accepting the Settings prompt while a task runs leaves Settings on top of the Dashboard, the prompt gone.
        client.Send("tap miniplay.png");
        at = client.WaitFor("minipause.png", 20, at);
        client.Send("tap Settings");
        at = client.WaitFor("Navigating to the Setting page will pause the task timer", 20, at);
        client.Send("tap Yes, Navigate");
        client.WaitFor("=== Settings over Dashboard ===", 20, at);
    }
}
