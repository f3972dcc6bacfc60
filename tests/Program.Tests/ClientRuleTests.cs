using System.Diagnostics;
using System.Reflection;
using Zentatec;
using Zentatec.Utilities;

namespace Program.Tests;

/// <summary>
/// Rule tests of 003's non-UI classes, in-process: InternalLogger, ApiService's error log,
/// JsonDeserializer, StateStorage and WorkDateTime.
/// </summary>
public class ClientRuleTests : IDisposable
{
    readonly string? realHome = Environment.GetEnvironmentVariable("HOME");
    readonly string home = Repo.TempFolder();

    // The request log (Documents/Dalmenix Client under HOME) goes to a test profile.
    public ClientRuleTests()
    {
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
    }

    public void Dispose() => Environment.SetEnvironmentVariable("HOME", realHome);

    class SecondScheme { }

    // A message with braces is written as it is, followed by the exception; a logger made with the
    // second scheme's level can still log through the first scheme.
    [Fact]
    public void LoggerWritesBracesAndTheExceptionAndWorksWithEitherLevel()
    {
        var written = new StringWriter();
        EventHandler<InitializingTraceSourceEventArgs> listen = (_, e) =>
        {
            if (e.TraceSource.Name == typeof(ClientRuleTests).FullName) e.TraceSource.Listeners.Add(new TextWriterTraceListener(written));
        };
        TraceSource.Initializing += listen;
        try
        {
            var logger = new InternalLogger(typeof(ClientRuleTests), InternalLogger.LOGGER_LEVEL.ALL);
            logger.LogRecord(InternalLogger.LOGGER_LEVEL.SEVERE, "Saving {draft} failed", new IOException("disk full"));
            logger.LogRecord(InternalLogger.LOGGER_LEVEL.INFO, "Sync done", new TimeoutException("slow answer"));
        }
        finally
        {
            TraceSource.Initializing -= listen;
        }

        Assert.Contains("Saving {draft} failed System.IO.IOException: disk full", written.ToString());
        Assert.Contains("Sync done System.TimeoutException: slow answer", written.ToString());
        new InternalLogger(typeof(SecondScheme), InternalLogger.LoggerLevel.INFO).LogRecord(InternalLogger.LOGGER_LEVEL.INFO, "Started", null);
    }

    // A failing request while the working directory cannot be written still returns its error
    // response, and the error goes to the request log in Documents.
    [Fact]
    public async Task FailingRequestIsLoggedInDocumentsWhateverTheWorkingDirectory()
    {
        string workingDirectory = Environment.CurrentDirectory;
        Environment.CurrentDirectory = "/proc";
        Response response;
        try
        {
            response = await new ApiService().ProjectById("usr-1", "token");
        }
        finally
        {
            Environment.CurrentDirectory = workingDirectory;
        }

        Assert.Equal(StatusCode.NETWORK_ERROR, response.StatusCode);
        string log = File.ReadAllText(Path.Combine(home, "Documents", "Dalmenix Client", "ClientapplicationApiRequestLog.txt"));
        Assert.Contains("ERROR: ", log);
    }

    // The configuration document's break reasons and setting come back to the caller.
    [Fact]
    public void CompanyConfigurationIsReturnedWithItsBreakReasons()
    {
        CompanyConfiguration configuration = new JsonDeserializer().DeserializeCompanyConfiguration(
            """{ "allowUsersToAddBreakReasons": 1, "breakReasons": "[{\"Id\":\"br-1\",\"Title\":\"Lunch\"},{\"Id\":\"br-2\",\"Title\":\"Tea Break\"}]" }""");

        Assert.True(configuration.AllowUsersToAddBreakReasons);
        Assert.Equal(new[] { "Lunch", "Tea Break" }, configuration.BreakReasons.Select(reason => reason.Title));
    }

    // Threads adding new keys while others read lose none of them and throw nothing.
    [Fact]
    public void StateAddedFromManyThreadsAtOnceIsAllKept()
    {
        Type storage = typeof(ApiService).Assembly.GetType("Zentatec.StateStorage")!;
        var set = storage.GetMethod("Setstring")!.CreateDelegate<Action<string, string>>();
        var isPersisted = storage.GetMethod("IsPersistedState")!.CreateDelegate<Func<string, bool>>();
        string prefix = Guid.NewGuid().ToString("N");

        Parallel.For(0, 8, thread =>
        {
            for (int i = 0; i < 5000; i++)
            {
                if (thread % 2 == 0) set($"{prefix}-{thread}-{i}", "value");
                else isPersisted($"{prefix}-{thread - 1}-{i}");
            }
        });

        var lost = from thread in new[] { 0, 2, 4, 6 } from i in Enumerable.Range(0, 5000)
                   where !isPersisted($"{prefix}-{thread}-{i}") select $"{thread}-{i}";
        Assert.Empty(lost);
    }

    // In a zone at UTC+05:30 the work day runs from local midnight to the next local midnight.
    [Fact]
    public async Task WorkDayWindowIsTheZonesLocalDay()
    {
        TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById("Asia/Colombo");

        WorkDateTime day = await WorkDateTime.InitAsync(zone);

        DateTimeOffset start = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds(day.DateStartedTimestamp), zone);
        DateTimeOffset end = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds(day.DateEndedTimestamp), zone);
        Assert.Equal(day.FormattedDate + " 00:00", start.ToString("yyyy-MM-dd HH:mm"));
        Assert.Equal(day.FormattedTommorrowDate + " 00:00", end.ToString("yyyy-MM-dd HH:mm"));
    }
}
