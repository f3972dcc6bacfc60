using System.Collections.Generic;

namespace Zentatec
{
    public class CompanyConfiguration
    {
        public string Id { get; set; }
        public int AppIdleTime { get; set; }
        public bool IsScreenCapturing { get; set; }
        public int NumberOfScreenShotsPerHour { get; set; }
        public bool IsTrackWithinShift { get; set; }
        public bool AllowUsersToAddBreakReasons { get; set; }
        public List<BreakReason> BreakReasons { get; set; }
        public bool AllowNotification { get; set; }
        public long CreatedAt { get; set; }
        public long UpdatedAt { get; set; }
        public bool ActiveSilentTracking { get; set; }
        public int IdleGracePeriod { get; set; }
    }
}
