using System;

namespace MusicApp.Models
{
    /// <summary>
    /// Describes this device's local time zone, as stored in tbl_DeviceTimeZone.
    /// </summary>
    public class TimeZoneHelper
    {
        public string GetTimeZoneDisplayName()
        {
            return TimeZoneInfo.Local.DisplayName;
        }

        public string GetTimeZoneId()
        {
            return TimeZoneInfo.Local.Id;
        }

        /// <summary>
        /// The standard offset from UTC, without daylight saving time, e.g. 05:30:00.
        /// </summary>
        public TimeSpan GetTimeZoneOffset()
        {
            return TimeZoneInfo.Local.BaseUtcOffset;
        }
    }
}
