using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.NS.Utilities
{
    internal static class NsResponseOps
    {
        public static readonly string NsErrorKey = "X-SMP-NSError";

        /// <summary>
        /// The first agent release (7.7) that reads encrypted client policy data as the server stores it.
        /// </summary>
        public static readonly Version ParkCityVersion = new Version(7, 7, 0, 0);

        public static bool IsParkCity(Version agentVersion)
        {
            return agentVersion != null && agentVersion >= ParkCityVersion;
        }

        /// <summary>
        /// Tells the agent the server's error code in the NS error header.
        /// </summary>
        public static void HeaderInsertNsError(System.Web.HttpResponse response, int error)
        {
            response.AppendHeader(NsErrorKey, error.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static bool IsHeadRequest(System.Web.HttpContext ctx)
        {
            var req = ctx != null ? ctx.Request : null;
            return req != null && req.HttpMethod == "HEAD";
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static String SafeMax(this String s, int max, bool ellipsis = true)
        {
            if (s != null)
            {
                if (s.Length > max)
                {
                    return s.Substring(0, max) + (ellipsis ? " ..." : null);
                }
                else return s;
            }
            return null;
        }
    }
}
