// Stand-in for the AvalancheX framework: the time of the application's zone (Central European).
using System;

namespace AvalancheX.Components
{
    public static class DateTimeSupport
    {
        public static DateTime CESTNow
        {
            get
            {
                foreach (string id in new[] { "Europe/Prague", "Central Europe Standard Time" })
                    try { return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, id); } catch (TimeZoneNotFoundException) { }
                return DateTime.Now;
            }
        }
    }
}
