using System;

namespace TelveVo.Licensor.Utility
{
    /// <summary>
    /// Utility to convert UNIX timestamps to DateTime objects.
    /// </summary>
    /// <remarks>
    /// UNIX time is defined as Gregorian UTC, since 1970-01-01T00:00:00Z.
    /// </remarks>
    public class UnixDateTime
    {
        /// <summary>
        /// Beginning of the UNIX epoch.
        /// </summary>
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Decode an unix time into a UTC datetime object.
        /// </summary>
        /// <param name="unixDate">Unix datetime integer.</param>
        /// <returns>UTC datetime.</returns>
        public static DateTime Decode(int unixDate)
        {
            // Negative values give dates before 1970.
            return Epoch.AddSeconds((double)unixDate);
        }

        /// <summary>
        /// Decode an unix time into a UTC datetime object.
        /// </summary>
        /// <param name="unixDate">Unix datetime long.</param>
        /// <returns>UTC datetime.</returns>
        public static DateTime Decode(long unixDate)
        {
            return Epoch.AddSeconds((double)unixDate);
        }

        /// <summary>
        /// Encode a datetime object into a UNIX time
        /// </summary>
        /// <param name="date">UTC datetime object.</param>
        /// <returns>UNIX time equivalent of the input.</returns>
        public static long Encode(DateTime date)
        {
            // DateTime subtraction ignores DateTimeKind, so the input must already be UTC.
            // Fractional seconds are truncated toward zero.
            return (long)(date - Epoch).TotalSeconds;
        }
    }
}
