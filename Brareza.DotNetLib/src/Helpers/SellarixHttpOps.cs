/*
 * Builds `HttpWebRequest` objects with optional credentials, POST or GET, a timeout and a
 * keep-alive flag read from a registry-backed value. It runs caller code on them through
 * `Execute`, which logs failures at profile severity and rethrows them. The XML variants open the
 * response, wrap it in an `XmlTextReader` with the chosen encoding (UTF-8 by default) and pass
 * that reader to the caller.
 */
using System;
using System.Net;
using System.Text;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Xml;

using Brareza.DotNetLib.Constructs;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib.Helpers
{
    public static class SellarixHttpOps
    {
        /// <summary>
        /// The registry value named `httpKeepAlive` under this key falls back to 0, which turns
        /// keep-alive off. It is read through `TimedRegistryValue` with a five-second span.
        /// </summary>
        private static readonly TimedRegistryValue<int> HttpKeepAliveRegistrySetting =
            new TimedRegistryValue<int>(
                TimeSpan.FromSeconds(5),
                @"SOFTWARE\Brareza\TaskManagement",
                "httpKeepAlive",
                0);

        public static HttpWebRequest Create(string url, ICredentials credentials = null, bool isPost = false, int timeout = -1)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.KeepAlive = HttpKeepAliveRegistrySetting.Value != 0;
            httpWebRequest.Method = isPost ? "POST" : "GET";

            if (credentials != null)
                httpWebRequest.Credentials = credentials;

            // A timeout of zero or less, including the default -1, leaves the request's own
            // default timeout in place.
            if (timeout > 0)
                httpWebRequest.Timeout = timeout;

            // Profile logging needs `InnerProcessRemoting` above 1. Above 2 the current stack
            // trace is appended to the message.
            if (LogHelper.InnerProcessRemoting > 1 && SellarixLog.IsProfile)
                SellarixLog.ReportProfileWithSource(
                    "SellarixHttpOps",
                    $"({httpWebRequest.RequestUri.Scheme} {httpWebRequest.Method}): " +
                    $"auth={(credentials != null ? "yes" : "no")}, timeout={TimeSpan.FromMilliseconds(httpWebRequest.Timeout)}, " +
                    $"wid={SellarixPerformance.CurrentUserName}, " +
                    $"keepAlive={httpWebRequest.KeepAlive},\n " +
                    $"{httpWebRequest.RequestUri}{(LogHelper.InnerProcessRemoting > 2 ? ("\n" + Environment.StackTrace) : null)}");

            return httpWebRequest;
        }

        /// <summary>
        /// Exceptions from either building the request or running `action` are logged and then
        /// rethrown with `throw;`, so callers see the original exception and stack. The logged
        /// timeout is the raw argument, so the default -1 appears as a negative one-millisecond
        /// span.
        /// </summary>
        public static T Execute<T>(Func<HttpWebRequest, T> action, string url, ICredentials credentials = null, bool isPost = false, int timeout = -1)
        {
            try
            {
                var request = Create(url, credentials, isPost, timeout);

                return action(request);
            }
            catch (Exception ex)
            {
                if (SellarixLog.IsProfile)
                    SellarixLog.ReportExceptionWithSource(SellarixLog.SeverityProfile, "SellarixHttpOps", ex, $"({(isPost ? "POST" : "GET")}) failed: " +
                        $"auth={(credentials != null ? "yes" : "no")}, timeout={TimeSpan.FromMilliseconds(timeout)}, wid={SellarixPerformance.CurrentUserName},\n " +
                        $"{url}");
                throw;
            }
        }

        public static T ExecuteXmlTextReader<T>(Func<XmlTextReader, T> action, Encoding enc, string url, ICredentials credentials = null,
                                                bool isPost = false, int timeout = -1)
        {
            return Execute(
                action: request =>
                {
                    // The response and reader are disposed as soon as `action` returns, so
                    // `action` must finish all reading before it returns; a result that reads
                    // lazily from the reader would fail afterwards.
                    using (var response = request.GetResponse())
                    using (var reader = new XmlTextReader(new System.IO.StreamReader(response.GetResponseStream(), enc)))
                    {
                        // With no resolver, the reader does not fetch external DTDs or entities
                        // that the response refers to.
                        reader.XmlResolver = null;
                        return action(reader);
                    }
                },
                url: url,
                credentials: credentials,
                isPost: isPost,
                timeout: timeout);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static T ExecuteXmlTextReader<T>(Func<XmlTextReader, T> action, string url, ICredentials credentials = null, bool isPost = false,
                                                int timeout = -1)
        {
            // Same as the overload above, with the response decoded as UTF-8.
            return ExecuteXmlTextReader<T>(action, Encoding.UTF8, url, credentials, isPost, timeout);
        }
    }
}
