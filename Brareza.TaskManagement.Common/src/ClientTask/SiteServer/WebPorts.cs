/*
 * Holds the HTTP and HTTPS port numbers of a web site, each possibly unknown, and formats them as
 * text. Both ports start as null.
 */
using System.Globalization;

namespace Brareza.TaskManagement.Common.ClientTask.SiteServer
{
    internal class WebPorts
	{
		#region Construction

        internal WebPorts()
        {
            HttpPort = null;
            HttpsPort = null;
        }

        #endregion

        #region Public interface

        internal int? HttpPort
        {
            get;
            set;
        }

        internal int? HttpsPort
        {
            get;
            set;
        }

        /// <summary>
        /// With HttpPort 80 and HttpsPort null this returns "http=80 https=unknown".
        /// </summary>
        public override string ToString()
        {
            return string.Format("http={0} https={1}", PortNumberAsString(HttpPort), PortNumberAsString(HttpsPort));
        }

        #endregion

        #region Private implementation

        /// <summary>
        /// Null prints as unknown; any other value prints with the invariant culture.
        /// </summary>
        private static string PortNumberAsString(int? portNumber)
        {
            if (!portNumber.HasValue)
                return "unknown";

            return portNumber.Value.ToString(CultureInfo.InvariantCulture);
        }

        #endregion
	}
}
