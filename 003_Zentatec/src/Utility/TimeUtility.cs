/*
 * Keeps an app-wide UTC clock anchored to a server timestamp. Initialize, when a user session
 * exists, fetches the server time, stores it together with the system UTC time at arrival, starts
 * two timers and sets the flag. Without a session it returns early, and the getters then return
 * DateTime.UtcNow. A one-second timer advances both stored values together, and a one-minute timer
 * fetches the server time again to correct drift. The getters and timer callbacks use LockObject
 * around the stored pair; the rest formats times and resolves time zones.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zentatec.Utilities;

namespace Zentatec.Utility;

public static class TimeUtility
{
    private static readonly Object LockObject = new Object();
    private static readonly TimeZoneInfo HostComputerTimeZone = TimeZoneInfo.Local;
    public static readonly TimeZoneInfo DefaultDateTimeZone = TimeZoneInfo.Utc;
    /// <summary>
    /// hh with tt gives a 12-hour clock followed by an AM or PM designator.
    /// </summary>
    public static readonly string DefaultDateTimePattern = "yyy.MMMM.dd hh:mm tt";
    public static DateTime? unixTimestampUtc;
    public static DateTime? pcUnixTimestampUtc;
    private static Timer timestampUpdater;
    private static Timer timePeriodChecker;

    private static bool Initialized { get; set; }

    public static bool IsInitialized() 
    {
        return Initialized;
    }

    public static DateTime GetCurrentTimeStamp()
    {
        lock (LockObject)
        {
            return unixTimestampUtc ?? DateTime.UtcNow;
        }
    }

    public static Int64 GetCurrentTimeStampMilleseconds()
    {
        // For a Utc-kind value the offset is zero, so the result is Unix milliseconds in UTC.
        return new DateTimeOffset(GetCurrentTimeStamp()).ToUnixTimeMilliseconds();
    }

    public static DateTime GetCurrentPcTimestamp()
    {
        lock (LockObject)
        {
            return pcUnixTimestampUtc ?? DateTime.UtcNow;
        }
    }

    public static async Task Initialize()
    {
        try 
        {
            var currentUserSession = await GetCurrentUserSessionAsync();
            if(currentUserSession == null) 
            {
                return;
            }
            var remoteUnixUtcTimestamp = await GetRemoteUTCTimestampAsync();
            lock (LockObject)
            {
                pcUnixTimestampUtc = DateTime.UtcNow;
                unixTimestampUtc = remoteUnixUtcTimestamp;
            }
            startTimers();
            Initialized = true;
        } 
        catch(Exception) 
        {
            throw;
        }
    }

    private static async Task<DateTime> GetRemoteUTCTimestampAsync()
    {
        var apiService = new ApiService();
        var response = await apiService.callgetUTCtimestamp();
        if(response.IsError() == true) 
        {
            // On an error response the recorded PC time is returned, or the system UTC time if
            // none is recorded yet. On the first Initialize call, that makes the stored server
            // time equal to the system time.
            return pcUnixTimestampUtc ?? DateTime.UtcNow;
        }
        var timestampInUnixSeconds = response.Data.GetProperty("timestamp").GetInt64();
        // The Unix seconds become a Utc-kind DateTime.
        var serverTimestampUtc = DateTimeOffset.FromUnixTimeSeconds(timestampInUnixSeconds).UtcDateTime;
        return serverTimestampUtc;
    }

    private static void startTimers()
    {
        // The tick timer first fires after one second and then every second, and the drift check
        // first fires after one minute and then every minute.
        timestampUpdater = new Timer(UpdateTimeStamps, null, 1000, 1000);
        timePeriodChecker = new Timer(CheckTimePerioAccuracy, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
    }

    private static void UpdateTimeStamps(object state)
    {
        lock (LockObject)
        {
            // Nothing advances until both values are set. Adding one second to each keeps the gap
            // between server time and PC time fixed.
            if(unixTimestampUtc != null && pcUnixTimestampUtc != null)
            {
                unixTimestampUtc = unixTimestampUtc.Value.AddSeconds(1);
                pcUnixTimestampUtc = pcUnixTimestampUtc.Value.AddSeconds(1);
            }
        }
    }

    private static async void CheckTimePerioAccuracy(object state)
    {
        DateTime externalServerTimeStampUtc;
        try
        {
            externalServerTimeStampUtc = await GetRemoteUTCTimestampAsync();
        }
        catch (Exception)
        {
            // A failed check leaves the clock as it is until the next one.
            return;
        }
        lock (LockObject)
        {
            var currentTimestamp = DateTime.UtcNow;
            // When pcUnixTimestampUtc is null, the difference is 0, so the server time is adopted
            // below.
            var timeDifSinceLastChange = (currentTimestamp - pcUnixTimestampUtc)?.TotalSeconds ?? 0;
            // If the counted PC time is behind the real clock by less than 60 s, both clocks move
            // on by that lag, so the server offset is kept. Otherwise the server time is adopted.
            if (timeDifSinceLastChange > 0 && timeDifSinceLastChange < 60)
            {
                // For example, counted PC time 10:00:00 against real 10:00:12 is a 12 s lag, so
                // both values move ahead 12 s.
                unixTimestampUtc += currentTimestamp - pcUnixTimestampUtc;
                pcUnixTimestampUtc = currentTimestamp;
                return;
            }
            
            // pcUnixTimestampUtc is left unchanged here, so the next tick keeps advancing it from
            // its old value.
            unixTimestampUtc = externalServerTimeStampUtc;
        }
    }

    /// <summary>
    /// The session is returned as Object and used only for a null check.
    /// </summary>
    private static async Task<Object> GetCurrentUserSessionAsync()
    {
        return await UserSessionManager.GetCurrentUserSessionAsync();
    }

    public static string GetHumanReadableDateTime(long timestamp, TimeZoneInfo timeZone)
    {
        var timestampDateTime = DateTimeOffset.FromUnixTimeSeconds(timestamp).UtcDateTime;
        // ConvertTime on a Utc-kind DateTime yields the wall time in the given zone.
        var tilmestampInTimeZone = TimeZoneInfo.ConvertTime(timestampDateTime, timeZone);
        return tilmestampInTimeZone.ToString(DefaultDateTimePattern);
    }

    public static string GetHumanReadableTime(DateTime? dateTime, string timeZoneid)
    {
        if(dateTime == null)
        {
            return "-";
        }

        // FindSystemTimeZoneById throws TimeZoneNotFoundException for an unknown id.
        var timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneid);
        // An Unspecified-kind value is treated as local time by ConvertTime.
        var timeInTimeZone = TimeZoneInfo.ConvertTime((DateTime)dateTime, timeZone);

        return timeInTimeZone.ToString("hh:mm tt");
    }

    public static TimeZoneInfo InitDateTimeZone(String timezoneIdentifier)
    {
        var userTimezone = default(string);
        if (!string.IsNullOrEmpty(timezoneIdentifier))
        {
            // Only the text before the first space is taken as the id, so "UTC extra" becomes
            // "UTC". An id that is not a system zone falls back to TimeZoneInfo.Local.
            var zoneIdParsed = timezoneIdentifier.Split(' ')[0];
            userTimezone = TimeZoneInfo.GetSystemTimeZones().Select(tz => tz.Id).Contains(zoneIdParsed) ? zoneIdParsed : null;
        }

        if(userTimezone != null)
        {
            return TimeZoneInfo.FindSystemTimeZoneById(userTimezone);
        }
        
        return TimeZoneInfo.Local;
    }

    public static async Task<WorkDateTime> InitWorkDateTimeAsync()
    {
        // Uses the host zone captured when the type loads, not the result of InitDateTimeZone.
        return await WorkDateTime.InitAsync(HostComputerTimeZone);
    }
}
