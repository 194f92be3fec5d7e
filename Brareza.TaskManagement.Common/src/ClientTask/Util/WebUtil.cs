/*
 * Writes a "response" element. Its "result" attribute is "success" for a null exception, or
 * "failure" with the exception's full ToString text as element content. WriteResponseString
 * renders the same element to a string through StringBuilderCache.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Brareza.DotNetLib.Threading;

namespace Brareza.TaskManagement.Common.ClientTask.Util
{
	[Obsolete("We shouldn't need this anymore if using the XmlHttp base classes")]
	public class WebUtil
	{
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		public WebUtil()
		{
		}

		public static void WriteResponse(XmlTextWriter wr, Exception e)
		{
			wr.WriteStartElement("response");
			if (e == null)
			{
				wr.WriteAttributeString("result", "success");
			}
			else
			{
				wr.WriteAttributeString("result", "failure");
				wr.WriteString(e.ToString());
			}
			wr.WriteEndElement();
		}

		public static string WriteResponseString(Exception e)
		{
			return StringBuilderCache.ToXml(xwr =>
			{
				WriteResponse(xwr, e);
			});
		}
	}
}
