namespace Program.Tests;

/// <summary>Sign-in, password and start-up jobs (JOBS.md Z1-Z6, Z19) through HeadlessHost and the portal stand-in.</summary>
public class SignInJobTests
{
    static readonly string DefaultSeed = File.ReadAllText(Path.Combine(Repo.Stubs, "portal", "data.json"));

    [Fact]
    public void Z1_SignInOpensDashboardAndRejectsMistakes()
    {
        using var portal = Portal.Start(DefaultSeed);
        using var client = Client.Start(portal);
        client.WaitFor("=== MainPage");

        client.Send("tap Login");
        int at = client.WaitFor("username should not be empty");
        client.Send("tap Close");
        client.Send("type emailEntry nimal");
        client.Send("tap Login");
        at = client.WaitFor("Email should be a valid format", from: at);
        client.Send("tap Close");
        client.Send("type emailEntry nimal@example.com");
        client.Send("type passwordEntry wrong-password");
        client.Send("tap Login");
        at = client.WaitFor("Your email or password is invalid. Please try again.", from: at);
        client.Send("tap Close");

        client.Send("type passwordEntry Nimal@2024");
        client.Send("tap Login");
        client.WaitFor("Welcome back, Nimal Perera!", 40, at);
        portal.WaitFor("work-status-log START");
        portal.WaitFor("online-status");

        // Z19: every portal call is logged, with passwords masked.
        string log = File.ReadAllText(Path.Combine(client.Home, "Documents", "Dalmenix Client", "ClientapplicationApiRequestLog.txt"));
        Assert.Contains("client-login-mac", log);
        Assert.DoesNotContain("Nimal@2024", log);
    }
}
