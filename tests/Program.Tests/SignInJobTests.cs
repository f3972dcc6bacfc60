using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Program.Tests;

/// <summary>Sign-in, password and start-up jobs (JOBS.md Z1-Z6, Z19) through HeadlessHost and the portal stand-in.</summary>
public class SignInJobTests
{
    [Fact]
    public void Z1_SignInOpensDashboardAndRejectsMistakes()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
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
    [Fact]
    public async Task Z2_ForcedSignInEndsTheOtherDevicesSession()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        // The other device: another machine (another macAddress) signed in at the portal.
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{portal.Port}/api/") };
        var signIn = await http.PostAsync("client-login-mac", new StringContent(
            "{\"email\":\"nimal@example.com\",\"password\":\"Nimal@2024\",\"macAddress\":\"0A:1B:2C:3D:4E:5F\"}", Encoding.UTF8, "application/json"));
        string otherToken = JsonNode.Parse(await signIn.Content.ReadAsStringAsync())!["data"]!["token"]!.GetValue<string>();

        using var client = Client.Start(portal);
        SignIn(client, "nimal@example.com", "Nimal@2024");
        int at = client.WaitFor("Account Already Active", 40);
        client.Send("tap Yes");
        client.WaitFor("Welcome back, Nimal Perera!", 40, at);
        portal.WaitFor("force-logout user=usr-1");

        var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Get, "companies/cmp-1001");
        request.Headers.Add("Authorization", "Bearer " + otherToken);
        Assert.Equal(HttpStatusCode.Unauthorized, (await http.SendAsync(request)).StatusCode);

        // Remember me was not ticked: the next start stays on sign-in.
        client.Send("quit");
        Assert.True(client.Exited());
        int mark = portal.Output.Length;
        using var next = Client.Start(portal, client.Home);
        next.WaitFor("=== MainPage", 40);
        portal.WaitFor("GET /api/client-app-latest-version", 40, mark);
        Thread.Sleep(3000);
        Assert.DoesNotContain("Welcome back", next.Output);
        Assert.DoesNotContain("validate-auth", portal.Output[mark..]);
    }

    [Fact]
    public void Z3_NewUserSetsPasswordThenSignsInWithIt()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        using var client = Client.Start(portal);
        SignIn(client, "kamala@example.com", "Welcome@123");
        int at = client.WaitFor("=== ChangePassword", 40);

        client.Send("type opass Welcome@123");
        client.Send("type npass Kamala@2025");
        client.Send("type cpass Kamala@2026");
        client.Send("tap Reset Password");
        at = client.WaitFor("Password does not match.", from: at);
        client.Send("type cpass Kamala@2025");
        string source = Path.Combine(client.Home, "Documents", "Dalmenix Client", "source.xml");
        File.Move(source, source + ".away");
        client.Send("tap Reset Password");
        at = client.WaitFor("Error occurred while changing initial password", 40, at);
        Assert.DoesNotContain("password-changed", portal.Output);
        client.Send("tap Close");
        File.Move(source + ".away", source);
        client.Send("tap Reset Password");
        at = client.WaitFor("Successfully reset your password.", 40, at);
        portal.WaitFor("password-changed user=usr-2");

        client.Send("tap Back to Login");
        at = SignIn(client, "kamala@example.com", "Kamala@2025", at);
        client.WaitFor("Welcome back, Kamala Silva!", 40, at);
    }

    [Fact]
    public void Z4_ForgotPasswordMailsATemporaryPassword()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        using var client = Client.Start(portal);
        client.WaitFor("=== MainPage");
        client.Send("tap Forgot password?");
        int at = client.WaitFor("=== ResetPassword");

        client.Send("type emailvalue ruwan");
        client.Send("tap Reset Password");
        at = client.WaitFor("Invalid email address.", from: at);
        client.Send("type emailvalue nobody@example.com");
        client.Send("tap Reset Password");
        at = client.WaitFor("No account found for this email", 40, at);
        client.Send("tap Close");

        client.Send("type emailvalue ruwan@example.com");
        client.Send("tap Reset Password");
        at = client.WaitFor("Password reset successful!", 40, at);
        portal.WaitFor("mail to=ruwan@example.com temporary password=");

        // The portal cannot be reached: the loader closes and the failure is shown.
        client.Send("tap Back to Login");
        at = client.WaitFor("=== MainPage over", from: at);
        client.Send("tap Forgot password?");
        at = client.WaitFor("=== ResetPassword ===", from: at);
        portal.Process.Kill(true);
        portal.Process.WaitForExit();
        client.Send("type emailvalue ruwan@example.com");
        client.Send("tap Reset Password");
        client.WaitFor("Error occurred while login", 40, at);
    }

    [Fact]
    public void Z5_UpdateOfferedAtStartDownloadsAndOpensThePackage()
    {
        var seed = JsonNode.Parse(Portal.DefaultSeed)!;
        seed["latestVersion"] = "3.0.2";
        using var portal = Portal.Start(seed.ToJsonString());
        // The version check needs the token of an earlier sign-in.
        string home = SignInAndQuit(portal, rememberMe: false);

        using (var declined = Client.Start(portal, home))
        {
            int at = declined.WaitFor("New Update is available please confirm", 40);
            declined.Send("tap No");
            declined.WaitFor("=== MainPage", 20, at);
            declined.Send("quit");
            Assert.True(declined.Exited());
        }

        using var client = Client.Start(portal, home);
        client.WaitFor("New Update is available please confirm", 40);
        client.Send("tap Yes, Update");
        int done = client.WaitFor("App Installer stand-in: installing package", 40);
        client.WaitFor("Dalmenix_3.0.2.msix", from: done);
        client.WaitFor("progressLabel: 100%");
        client.Send("tap Cancel");
        int asked = client.WaitFor("Are you sure you want to cancel the ongoing update process ?", from: done);
        client.Send("tap Yes, Cancel");
        client.WaitFor("=== MainPage", from: asked);
    }

    [Fact]
    public void Z6_RememberMeSignsInByItselfAtTheNextStart()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        string home = SignInAndQuit(portal, rememberMe: true);

        using var client = Client.Start(portal, home);
        client.WaitFor("Welcome back, Nimal Perera!", 40);
        portal.WaitFor("POST /api/validate-auth 200");
    }

    /// <summary>Types email and password on the sign-in page (the first shown after FROM) and taps Login.</summary>
    static int SignIn(Client client, string email, string password, int from = 0)
    {
        int at = client.WaitFor("=== MainPage", from: from);
        client.Send("type emailEntry " + email);
        client.Send("type passwordEntry " + password);
        client.Send("tap Login");
        return at;
    }

    /// <summary>A first start on a new HOME that signs Nimal in and quits; returns the HOME for the next start.</summary>
    static string SignInAndQuit(Portal portal, bool rememberMe)
    {
        string home = Client.NewProfile();
        using var first = Client.Start(portal, home);
        first.WaitFor("=== MainPage");
        if (rememberMe) first.Send("check rememberMe true");
        SignIn(first, "nimal@example.com", "Nimal@2024");
        first.WaitFor("Welcome back, Nimal Perera!", 40);
        first.Send("quit");
        Assert.True(first.Exited());
        return home;
    }
}
