/*
 * Carries a nullable timestamp value, which is null when none is set.
 */
namespace Zentatec.Utility
{
    public class TimestampResponse
    {
        public long? Timestamp { get; set; }
    }
}
