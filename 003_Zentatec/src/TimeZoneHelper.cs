using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Zentatec
{
    public class TimeZoneHelper
    {
        /// <summary>
        /// Resolution order is the exact system ID, then the first zone whose display name contains
        /// the text (ignoring case), then UTC. It throws only if the UTC lookup also fails. A null
        /// ID throws ArgumentNullException, which is not caught.
        /// </summary>
        public static TimeZoneInfo GetTimeZone(string dynamicTimeZoneId)
        {
            try
            {
                // First, try to find the time zone by ID
                return TimeZoneInfo.FindSystemTimeZoneById(dynamicTimeZoneId);
            }
            catch (TimeZoneNotFoundException)
            {
                Console.WriteLine($"Time zone '{dynamicTimeZoneId}' not found. Attempting to resolve dynamically.");

                // Dynamically resolve based on available system time zones
                var dynamicTimeZone = TimeZoneInfo.GetSystemTimeZones()
                    .FirstOrDefault(tz => tz.DisplayName.Contains(dynamicTimeZoneId, StringComparison.OrdinalIgnoreCase));

                if (dynamicTimeZone != null)
                {
                    return dynamicTimeZone;
                }

                // Fallback to a generic timezone based on the OS
                string fallbackId = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "UTC" : "Etc/UTC";

                try
                {
                    return TimeZoneInfo.FindSystemTimeZoneById(fallbackId);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Fallback time zone error: {ex.Message}");
                    throw;
                }
            }
        }

        // Helper to convert a date-time to a specific time zone
        public static DateTime ConvertToTimeZone(DateTime targetDate, string dynamicTimeZoneId)
        {
            var timeZoneInfo = GetTimeZone(dynamicTimeZoneId);
            // ConvertTime reads targetDate by its Kind, and an Unspecified value is treated as
            // local time.
            return TimeZoneInfo.ConvertTime(targetDate, timeZoneInfo);
        }
    }
}
