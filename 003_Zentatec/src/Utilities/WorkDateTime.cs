/*
 * Holds one process-wide instance describing the current work date in one time zone: today's and
 * tomorrow's date strings and the Unix-second bounds of today. InitAsync builds these from
 * TimeUtility's clock, initializing TimeUtility first when needed, and only then publishes the
 * instance. Init publishes an instance with just the zone set, so its strings stay null and its
 * timestamps zero. Each Init call replaces the previous instance, and GetInstance throws until one
 * of them has run.
 */
using System;
using System.Threading.Tasks;
using Zentatec.Utility;

namespace Zentatec.Utilities;

public class WorkDateTime
{
    static readonly String DATE_FORMAT = "yyyy-MM-dd";
    private static WorkDateTime INSTANCE;

    private TimeZoneInfo zoneId;

    private long dateStartedTimestamp;
    
    private long dateEndedTimestamp;

    private String formattedDate;

    private String formattedTomorrowDate;

    private DateTimeOffset zoneLocalDateTime;

    private WorkDateTime()
    {
        
    }

    private WorkDateTime(TimeZoneInfo zoneId)
    {
        this.zoneId = zoneId;
    }

    public static async Task<WorkDateTime> InitAsync(TimeZoneInfo zoneId)
    {
        var instance = new WorkDateTime(zoneId);
        await instance.InitializeAsync();
        // The assignment comes after initialization, so if InitializeAsync throws, an earlier
        // instance stays published.
        INSTANCE = instance;
        return INSTANCE;
    }

    private async Task InitializeAsync()
    {
        // Initialize can return without setting its flag when there is no user session, and the
        // clock read below then falls back to the system UTC time.
        if (!TimeUtility.IsInitialized()) 
        {
            await TimeUtility.Initialize();
        }

        // Drops sub-second precision, so 12:00:05.730 UTC becomes 12:00:05.
        var currentTimestamp = DateTimeOffset.FromUnixTimeSeconds(((DateTimeOffset)TimeUtility.GetCurrentTimeStamp()).ToUnixTimeSeconds());
        this.zoneLocalDateTime = TimeZoneInfo.ConvertTime(currentTimestamp, this.zoneId);
        this.formattedDate = this.zoneLocalDateTime.ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
        // Tomorrow is one calendar step on the local wall date, independent of any offset change.
        this.formattedTomorrowDate = this.zoneLocalDateTime.DateTime.AddDays(1).ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
        // Midnight of the zone's calendar date, at the zone's offset on that date. For example,
        // 23:30 at UTC+5 yields that date's 00:00 local, which is 19:00 UTC the day before.
        this.dateStartedTimestamp = new DateTimeOffset(DateTime.ParseExact(this.formattedDate, DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture), this.zoneId.GetUtcOffset(this.zoneLocalDateTime.Date)).ToUnixTimeSeconds(); 
        // The end is the next date's local midnight, so the window is 86400 seconds except on a
        // day when the zone's offset changes.
        this.dateEndedTimestamp = new DateTimeOffset(DateTime.ParseExact(this.formattedTomorrowDate, DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture), this.zoneId.GetUtcOffset(this.zoneLocalDateTime.Date.AddDays(1))).ToUnixTimeSeconds();
    }

    public static WorkDateTime Init(TimeZoneInfo zoneId)
    {
        INSTANCE = new WorkDateTime(zoneId);
        return INSTANCE;
    }

    public TimeZoneInfo ZoneId { get => zoneId; }

    public long DateStartedTimestamp { get => dateStartedTimestamp; }

    public long DateEndedTimestamp { get => dateEndedTimestamp; }
    public string FormattedDate { get => formattedDate; }
    public string FormattedTommorrowDate { get => formattedTomorrowDate; }

    public static WorkDateTime GetInstance()
    {
        if(INSTANCE == null)
        {
            throw new NullReferenceException("WorkDateTime instance should be initialized before accessing it");
        }

        return INSTANCE;
    }
}
