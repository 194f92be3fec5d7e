using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS.Messaging;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.NSMessaging.Filters
{
	/// <summary>
	/// Passes the NPMessages one notification policy raises (their source is the policy's guid).
	/// </summary>
	[Serializable]
	[Guid("3E8B5D21-9C47-4A6F-B0D2-6F1A4C7E9B38")]
	public class NPMessageFilter : NPMessageFilterBase
	{
		/// <summary>
		/// The policy whose messages pass; settable, unlike the filter's base property.
		/// </summary>
		public new string NSMessageSource
		{
			get { return m_source; }
			set { m_source = value ?? string.Empty; }
		}

		public override Guid NSMessageTypeGuid
		{
			get { return typeof(NPMessage).GUID; }
		}

		protected override void OnToXml(XmlTextWriter writer)
		{
			base.OnToXml(writer);
			writer.WriteElementString("nsMessageSource", m_source);
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			m_source = XmlUtils.GetXmlNodeText(itemNode, "nsMessageSource", string.Empty);
		}
	}

	/// <summary>
	/// Hands the settable source of NPMessageFilter to the base filter, which stores and matches it.
	/// </summary>
	[Serializable]
	public abstract class NPMessageFilterBase : NSMessageFilter
	{
		protected string m_source = string.Empty;

		public override string NSMessageSource
		{
			get { return m_source; }
		}
	}
}
