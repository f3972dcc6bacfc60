using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Dalmenix.Presentation.ViewModel;
using Newtonsoft.Json.Linq;
using Zentatec;

namespace Program.Tests;

/// <summary>
/// Rule tests of 003's HTTP layer, in-process: ApiService and HttpAdapter against the portal
/// stand-in on the port of the ApiUrl in this project's appsettings.json; and App.NormalizeVersion.
/// </summary>
public class HttpLayerTests : IDisposable
{
    const string Seed = """
        {
          "company": { "id": "cmp-1", "name": "Test Co", "timezone": "UTC", "configurationId": "cfg-1", "holidays": [] },
          "configuration": { "id": "cfg-1" },
          "users": [ { "id": "usr-1", "email": "ann@example.com", "password": "Ann@2024", "firstName": "Ann", "lastName": "Lee",
                       "companyId": "cmp-1", "isClientActive": false, "isAllowOfflineTask": true, "workSchedule": null } ],
          "projects": [],
          "activity": [ { "userId": "usr-1", "dayOffset": 0, "records": [
            { "name": "Editor", "status": "PRODUCTIVE", "duration": 300 },
            { "name": "Chat", "status": "NEUTRAL", "duration": 100 } ] } ],
          "latestVersion": "3.0.1"
        }
        """;

    readonly string? realHome = Environment.GetEnvironmentVariable("HOME");
    Process? portal;

    // The request log (Documents/Dalmenix Client under HOME) goes to a test profile.
    public HttpLayerTests()
    {
        string home = Repo.TempFolder();
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", realHome);
        if (portal == null) return;
        portal.Kill(true);
        portal.WaitForExit();
        portal.Dispose();
    }

    void StartPortal()
    {
        string seed = Path.Combine(Repo.TempFolder(), "seed.json");
        File.WriteAllText(seed, Seed);
        var psi = new ProcessStartInfo("node", $"\"{Path.Combine(Repo.Stubs, "portal", "server.js")}\" \"{seed}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        psi.Environment["PORT"] = new Uri(AppConfiguration.ApiUrl).Port.ToString();
        var listening = new TaskCompletionSource();
        var errors = new StringBuilder();
        portal = Process.Start(psi)!;
        portal.OutputDataReceived += (_, e) => { if (e.Data?.Contains("listening on") == true) listening.TrySetResult(); };
        portal.ErrorDataReceived += (_, e) => errors.AppendLine(e.Data);
        portal.BeginOutputReadLine();
        portal.BeginErrorReadLine();
        Assert.True(listening.Task.Wait(15_000), "portal stand-in did not start: " + errors);
    }

    // Path, query and Bearer header reach the portal (else 404, 400, 401); its 2xx answer comes
    // back whole in Data, with an empty Message.
    [Fact]
    public async Task SignedInQueryCallIsAnsweredInDataWithEmptyMessage()
    {
        StartPortal();
        var api = new ApiService();
        Response login = await api.CallUserLogin(new JObject { ["username"] = "ann@example.com", ["password"] = "Ann@2024" });
        string token = login.Data.GetProperty("data").GetProperty("token").GetString()!;

        Response response = await api.Productivity(token, "cmp-1", DateTime.UtcNow, "usr-1", "UTC");

        Assert.False(response.IsError());
        Assert.Equal(StatusCode.SUCCESS, response.StatusCode);
        Assert.Equal("", response.Message);
        JsonElement user = response.Data.GetProperty("data").GetProperty("productivityData")[0];
        Assert.Equal("usr-1", user.GetProperty("id").GetString());
        Assert.Equal(75, user.GetProperty("applicationDailyData")[0].GetProperty("applicationData")[0].GetProperty("percentage").GetDouble());
    }

    // Z4 mistake: the portal's error envelope is passed on as the Message text.
    [Fact]
    public async Task ErrorEnvelopeIsPassedOnAsMessage()
    {
        StartPortal();

        Response response = await new ApiService().CallForgetPasswordRequest(new JObject { ["username"] = "nobody@example.com" });

        Assert.True(response.IsError());
        Assert.Equal(StatusCode.NOT_FOUND, response.StatusCode);
        using JsonDocument message = JsonDocument.Parse(response.Message);
        Assert.Equal("No account found for this email", message.RootElement.GetProperty("message").GetString());
    }

    // Z1 mistake: the bare 404 for a wrong password becomes the "HTTP Error" envelope, which
    // sign-in turns into its own message.
    [Fact]
    public async Task BareNotFoundBecomesHttpErrorEnvelope()
    {
        StartPortal();

        Response api = await new ApiService().CallUserLogin(new JObject { ["username"] = "ann@example.com", ["password"] = "Wrong@2024" });
        Response login = await new LoginViewModelNew().SubmitLoginBtnAsync("ann@example.com", "Wrong@2024");

        Assert.Equal("""{"error":true,"status":404,"message":"HTTP Error: NotFound, Reason: Not Found","data":null}""", api.Message);
        Assert.Equal("Your email or password is invalid. Please try again.", login.Message);
    }

    // Nothing listening at ApiUrl: ApiService catches the HttpRequestException as NETWORK_ERROR.
    [Fact]
    public async Task UnreachablePortalGivesNetworkError()
    {
        Response response = await new ApiService().ProjectById("usr-1", "token");

        Assert.True(response.IsError());
        Assert.Equal(StatusCode.NETWORK_ERROR, response.StatusCode);
        Assert.StartsWith("Network error: ", response.Message);
    }

    // The version sent to the portal keeps MAJOR.MINOR.BUILD; a version with fewer parts is refused.
    // App's constructor needs the MAUI platform, so the method is called on an unconstructed App.
    [Fact]
    public void NormalizeVersionKeepsThreePartsAndRefusesTwo()
    {
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));

        Assert.Equal("3.0.1", app.NormalizeVersion("3.0.1.0"));
        Assert.Throws<ArgumentException>(() => app.NormalizeVersion("3.0"));
        // A one-part version is refused the same way, not read past its end.
        Assert.Throws<ArgumentException>(() => app.NormalizeVersion("3"));
    }

    // The minutely accuracy check keeps the server clock's offset from the PC clock while the
    // counted PC time lags by a few seconds; it does not reset the clock to the PC's time.
    [Fact]
    public void ClockAccuracyCheckKeepsTheServerOffset()
    {
        DateTime start = DateTime.UtcNow;
        try
        {
            Zentatec.Utility.TimeUtility.unixTimestampUtc = start.AddHours(1);
            Zentatec.Utility.TimeUtility.pcUnixTimestampUtc = start.AddSeconds(-5);
            typeof(Zentatec.Utility.TimeUtility).GetMethod("CheckTimePerioAccuracy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!
                .Invoke(null, new object?[] { null });
            Assert.True(SpinWait.SpinUntil(() => Zentatec.Utility.TimeUtility.GetCurrentPcTimestamp() >= start, 20_000));

            TimeSpan offset = Zentatec.Utility.TimeUtility.GetCurrentTimeStamp() - Zentatec.Utility.TimeUtility.GetCurrentPcTimestamp();
            Assert.InRange(offset.TotalSeconds, 3595, 3605);
        }
        finally
        {
            Zentatec.Utility.TimeUtility.unixTimestampUtc = null;
            Zentatec.Utility.TimeUtility.pcUnixTimestampUtc = null;
        }
    }
}
