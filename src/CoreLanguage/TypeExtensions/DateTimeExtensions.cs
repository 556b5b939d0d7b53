using System;

namespace appupdatercommon.CoreLanguage.TypeExtensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Whole seconds since 1970-01-01T00:00:00Z; a local time is converted to UTC first.
        /// </summary>
        public static long ToUnixTimestampSeconds(this DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }
    }
}
