/*
 * Holds one break reason record with its ids, title, free-text other reason, automatic-start flag
 * and duration, and names its database table.
 */
namespace Zentatec
{
    public class BreakReason
    {
        public long RowId { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public string OtherReason { get; set; }

        public bool IsStartedAutomatically { get; set; } = false;

        public long Duration { get; set; } = 0;


        public string GetDatabaseName()
        {
            return "break_reason";
        }
    }
}
