using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Program.Tests;

/// <summary>Insights, Settings and logout jobs (JOBS.md Z11, Z12, Z14) through HeadlessHost and the portal stand-in.</summary>
public class InsightsSettingsLogoutJobTests
{
    /// <summary>Waits until the last whole screen printed (down to the page under the modals) passes CHECK.</summary>
    static void WaitForScreen(Client client, Func<string, bool> check, int seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            string output = client.Output;
            string last = output[Math.Max(0, output.LastIndexOf("=== ", StringComparison.Ordinal))..];
            if (last.Contains("[page ") && check(last)) return;
            Thread.Sleep(200);
        }
        throw new Xunit.Sdk.XunitException("The screen did not come as expected. Output:\n" + client.Output);
    }

    [Fact]
    public void Z11_InsightsShowProductivityAndActivityForChosenDays()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        using var client = Client.Start(portal);
        int at = client.SignIn("nimal@example.com", "Nimal@2024");

        client.Send("tap Insights");
        at = client.WaitFor("ProductivityValue: 71.0%", 30, at);
        client.WaitFor("UnproductiveValue: 9.0%", from: at);
        client.WaitFor("NeutralValue: 18.0%", from: at);
        client.WaitFor("UnratedValue: 3.0%", from: at);
        string day = Regex.Match(client.Output, @"DatePicker weekPicker: (\S+)").Groups[1].Value;
        string quietDay = DateTime.Parse(day).AddDays(-10).ToString("yyyy-MM-dd");

        // A day without activity: the cards read 0% and the summary says "No Data".
        client.Send($"date weekPicker {quietDay}");
        at = client.WaitFor("ProductivityValue: 0%", from: at);
        client.Send($"date datePicker {quietDay}");
        at = client.WaitFor("LBLPnoData: No Data", from: at);

        // Back to the day with activity: the donut is drawn instead of "No Data".
        client.Send($"date datePicker {day}");
        WaitForScreen(client, s => s.Contains($"DatePicker datePicker: {day}") && !s.Contains("LBLPnoData"));
        portal.WaitFor("GET /api/reports/application-activity 200");

        // Signed in on another machine meanwhile, the request for the next day fails: the cards
        // are cleared with the chart instead of keeping the earlier day's figures.
        client.Send($"date weekPicker {day}");
        at = client.WaitFor("ProductivityValue: 71.0%", from: at);
        using var http = new HttpClient();
        Assert.True(http.PostAsync($"http://127.0.0.1:{portal.Port}/api/client-login-mac", new StringContent(
            "{\"email\":\"nimal@example.com\",\"password\":\"Nimal@2024\",\"macAddress\":\"0A:1B:2C:3D:4E:5F\",\"isForceLogoutDevices\":\"true\"}",
            System.Text.Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
        client.Send($"date weekPicker {DateTime.Parse(day).AddDays(-1):yyyy-MM-dd}");
        client.WaitFor("ProductivityValue: 0%", from: at);
    }

    [Fact]
    public void Z12_SettingsShowProfileAndScheduleAndChangePassword()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        using (var client = Client.Start(portal))
        {
            int at = client.SignIn("nimal@example.com", "Nimal@2024");
            client.Send("tap Settings");
            at = client.WaitFor("LBLName2: Nimal Perera", from: at);
            client.WaitFor("LBLEmail: nimal@example.com", from: at);
            client.Send("tap WorkScheduleTabButton");
            at = client.WaitFor("Schedule Name - Office Hours", from: at);
            foreach (string cell in new[] { "Shift - 5", "Fri 08:30 AM", "Fri 05:30 PM", "9 hrs 0 mins" })
                client.WaitFor(cell, from: at);

            client.Send("tap PasswordTabButton");
            client.Send("type TXTCurrentPwd Nimal@2000");
            at = client.WaitFor("Current password is incorrect", from: at);
            client.Send("type TXTNewPwd Nimal@2025");
            client.Send("type TXTConfirmPwd Nimal@2026");
            at = client.WaitFor("Password does not match", from: at);
            client.Send("type TXTCurrentPwd Nimal@2024");
            client.Send("type TXTConfirmPwd Nimal@2025");
            client.Send("tap BTNResetPwd");
            at = client.WaitFor("The password has been updated successfully!", 30, at);
            portal.WaitFor("password-changed user=usr-1");

            // Closing the popup logs out to sign-in; the new password then works.
            client.Send("tap Close");
            at = client.WaitFor("=== MainPage over", 30, at);
            int logout = portal.WaitFor("logout user=usr-1", 30);
            client.Send("type emailEntry nimal@example.com");
            client.Send("type passwordEntry Nimal@2025");
            client.Send("tap Login");
            client.WaitFor("Welcome back, Nimal Perera!", 40, at);
            portal.WaitFor("sign-in user=usr-1", from: logout);
        }

        // No schedule of his own: the company default.
        using var other = Client.Start(portal);
        int from = other.SignIn("ruwan@example.com", "Ruwan@2024");
        other.Send("tap Settings");
        other.Send("tap WorkScheduleTabButton");
        from = other.WaitFor("Schedule Name - General / 09:00 AM - 05:00 PM", from: from);
        other.WaitFor("No Work Schedule Found", from: from);

        // A static schedule without shifts: its error popup, and the page goes on.
        var seed = System.Text.Json.Nodes.JsonNode.Parse(Portal.DefaultSeed)!;
        seed["users"]![0]!["workSchedule"]!["shifts"] = new System.Text.Json.Nodes.JsonArray();
        using var emptyPortal = Portal.Start(seed.ToJsonString());
        using var empty = Client.Start(emptyPortal);
        from = empty.SignIn("nimal@example.com", "Nimal@2024");
        empty.Send("tap Settings");
        empty.Send("tap WorkScheduleTabButton");
        empty.WaitFor("MessageLabel: ERROR", from: from);
        empty.WaitQuiet();
        Assert.DoesNotContain("unhandled on UI thread", empty.Output);
    }

    [Fact]
    public void Z14_LogoutWithAndWithoutRememberMe()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        int mark;

        // Without Remember me: not while a task runs; "No" keeps working; "Yes" logs out and the app ends.
        using (var client = Client.Start(portal))
        {
            int at = client.SignIn("nimal@example.com", "Nimal@2024");
            portal.WaitQuiet();
            client.Send("tap miniplay.png");
            at = client.WaitFor("minipause.png", from: at);
            client.Send("tap logout.png");
            at = client.WaitFor("Offline task in running please pause the timer", from: at);
            client.Send("tap Close");
            client.Send("tap minipause.png");
            client.Send("tap logout.png");
            at = client.WaitFor("Are you sure you want to terminate your daily work and log out?", from: at);
            client.Send("tap No");
            at = client.WaitFor("=== Dashboard ===", from: at);
            client.Send("tap logout.png");
            client.WaitFor("Are you sure you want to terminate your daily work and log out?", from: at);
            client.Send("tap Yes");
            mark = portal.WaitFor("work-status-log STOP user=usr-1", 30);
            mark = portal.WaitFor("online-status user=usr-1 status=offline", from: mark);
            mark = portal.WaitFor("logout user=usr-1", from: mark);
            Assert.True(client.Exited());
        }

        // With Remember me, "Yes, remember me": session kept, no logout, and the next start signs in by itself.
        string home = Client.NewProfile();
        using (var client = Client.Start(portal, home))
        {
            int at = client.SignIn("nimal@example.com", "Nimal@2024", remember: true);
            client.Send("tap logout.png");
            client.WaitFor("Do you want to log in to the same account next time?", from: at);
            client.Send("tap Yes, remember me");
            mark = portal.WaitFor("session-state user=usr-1 rememberSession=true", 30, mark);
            mark = portal.WaitFor("work-status-log STOP user=usr-1", from: mark);
            mark = portal.WaitFor("online-status user=usr-1 status=offline", from: mark);
            Assert.True(client.Exited());
            Assert.DoesNotContain("logout user=", portal.Output[mark..]);
        }

        // "No, use a different account": Rememberme removed, logout, and the next start stays on sign-in.
        using (var client = Client.Start(portal, home))
        {
            int at = client.WaitFor("Welcome back, Nimal Perera!", 40);
            client.Send("tap logout.png");
            client.WaitFor("Do you want to log in to the same account next time?", from: at);
            client.Send("tap No, use a different account");
            mark = portal.WaitFor("logout user=usr-1", 30, mark);
            Assert.True(client.Exited());
        }
        Assert.DoesNotContain("Rememberme", File.ReadAllText(Path.Combine(home, "Documents", "Dalmenix Client", "source.xml")));
        using (var client = Client.Start(portal, home))
        {
            client.WaitFor("=== MainPage");
            portal.WaitFor("GET /api/client-app-latest-version", from: mark);
            Thread.Sleep(3000);
            Assert.DoesNotContain("Welcome back", client.Output);
        }
    }
}
