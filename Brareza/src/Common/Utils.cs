using System;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Text;

namespace Brareza.Common
{
    /// <summary>
    /// Small shared helpers: hashing, GUID parsing, SQL date bounds and deadlocks, durations.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The earliest date SQL Server's datetime holds (1753-01-01).
        /// </summary>
        public static readonly DateTime SqlDataTimeMinValue = SqlDateTime.MinValue.Value;

        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes as 32 lower-case hex digits (usable as a GUID).
        /// </summary>
        public static string GetMd5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

        public static bool TryParseGuid(string text, out Guid guid)
        {
            return Guid.TryParse(text, out guid);
        }

        /// <summary>
        /// True when the exception, or one it wraps, is SQL Server choosing the command as a
        /// deadlock victim (error 1205).
        /// </summary>
        public static bool IsSqlDeadlockException(Exception ex)
        {
            return Brareza.DotNetLib.Data.DbHelper.IsDeadlockException(ex);
        }

        /// <summary>
        /// How long the given number of units reaches back from now (months and years by the
        /// calendar).
        /// </summary>
        public static TimeSpan GetTimeSpan(int duration, TimeUnit unit)
        {
            DateTime now = DateTime.UtcNow;
            switch (unit)
            {
                case TimeUnit.Second: return TimeSpan.FromSeconds(duration);
                case TimeUnit.Minute: return TimeSpan.FromMinutes(duration);
                case TimeUnit.Hour: return TimeSpan.FromHours(duration);
                case TimeUnit.Day: return TimeSpan.FromDays(duration);
                case TimeUnit.Week: return TimeSpan.FromDays(7.0 * duration);
                case TimeUnit.Month: return now - now.AddMonths(-duration);
                case TimeUnit.Year: return now - now.AddYears(-duration);
                default: return TimeSpan.Zero;
            }
        }
    }
}
