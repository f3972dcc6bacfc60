namespace Zentatec
{
    /// <summary>
    /// One work-status entry as posted to users/{id}/work-status-log.
    /// </summary>
    public class WorkStatusLog
    {
        public enum LogWorkStatus
        {
            START,
            STOP,
            BREAK
        }

        public string userId { get; set; }
        public string userDate { get; set; }
        public long date { get; set; }
        public long actionTimestamp { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public LogWorkStatus workStatus { get; set; }
        public bool isSynced { get; set; }
        public string deviceId { get; set; }
        public string breakReasonId { get; set; }
        public string breakReasonTitle { get; set; }
        public bool isBreakAutomaticallyStart { get; set; }
        public long breakAutomaticalltStartDuration { get; set; }
    }
}
