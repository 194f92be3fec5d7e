using System;
using System.Xml;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Summary description for HtmlDrilldown.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class HtmlDrilldown : Drilldown
	{
		public HtmlDrilldown(string name, string target, string parameterString)
			: base(name)
		{
			myTarget = target;
			myParameterString = parameterString;
		}

		/// <summary>
		/// Deserialization throws an BrireRenException when the target node is absent.
		/// </summary>
		public HtmlDrilldown(XmlNode xml)
		{
			this.FromXml(xml);
		}

		protected HtmlDrilldown() {}
		#region Serialization
		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("drilldown");
			xw.WriteAttributeString("type", "html");
			this.ToXmlContent( xw );
			xw.WriteEndElement();		

		}

		protected override void ToXmlContent(XmlWriter xw)
		{
			base.ToXmlContent( xw );
			xw.WriteStartElement("target");
				// Target is written as CDATA, so URL characters such as & need no escaping.
				xw.WriteCData (myTarget);
			xw.WriteEndElement();

			// The query string element is left out when empty; FromXml then leaves the field null.
			if (!String.IsNullOrEmpty(myParameterString))
			{
				xw.WriteStartElement("queryString");
					xw.WriteCData (myParameterString);
				xw.WriteEndElement();	
			}
		}

		public override void FromXml(XmlNode xmlNode)
		{
			// The base reads the shared content first, matching the order used by ToXmlContent.
			base.FromXml (xmlNode);
			// This Html specific.
			XmlNode node = xmlNode.SelectSingleNode("target");

			if ( node != null )
			{
				myTarget = node.InnerText;
			}
			else
			{
				throw new BrireRenException("Html Drilldown xml is missing the target node.");
			}

			node = xmlNode.SelectSingleNode("queryString");
			if ( node != null )
			{
				myParameterString = node.InnerText;
			}
		}
		#endregion

		#region Properties
		public override string Target
		{
			get
			{
				return myTarget;
			}
		}

		/// <summary>
		/// Gets or sets the parameter string to use in the HTTP URL when this
		/// drilldown is displayed.
		/// </summary>
		public override string ParameterString
		{
			get
			{
				return myParameterString;
			}
			set
			{
				myParameterString = value;
			}
		}

		public override string Name
		{
			// Getting Name always goes through localization and caching.
			get { return this.GetDrillDownName( true ); }
			// The setter resets cacheName, so a later get builds the name again.
			set { base.Name = value; this.cacheName = null; }
		}
		#endregion

		private string GetDrillDownName( bool bLocalizeName )
		{
			// Once a name is cached, it is returned until Name is set again.
			if ( this.cacheName != null )
			{
				return this.cacheName;
			}

			// Save the name.
			string name = null;
			// When myName is null the result is null, and that null is also what gets cached.
			if ( myName != null )
			{
				if ( bLocalizeName )
				{
					name = this.GetLocalizedDrillDownName();
				}
				else
				{
					name = base.Name;
				}
			}

			// Return it.
			this.cacheName = name;
			return name;

		}

		/// <summary>
		/// The trimmed key is tried first, then the untrimmed key. When GetString echoes the key
		/// back, the string counts as not found and the raw name is kept. For example, " Sales "
		/// tries "drilldown.Sales" first.
		/// </summary>
		private string GetLocalizedDrillDownName()
		{
			string name = String.Empty;
			// Any failure, including a null base name, falls back to the raw name.
			try
			{
				// Initialize...
				name = base.Name;

				// Try to localize the drilldown name with trailing/leading spaces trimmed out first.
				string sStringID = "drilldown." + base.Name.Trim();

				// Fetch the string.
				name = Brareza.NS.Utilities.StringManager.GetString( Brareza.NS.Configuration.Core.NSLocalizationFallbackGuid, sStringID );

				// Check the result.
				if ( name == sStringID )
				{
					// try now just the "drilldown." for backwards compatibility.
					sStringID = "drilldown." + base.Name;

					// Fetch the string.			
					name = Brareza.NS.Utilities.StringManager.GetString( Brareza.NS.Configuration.Core.NSLocalizationFallbackGuid, sStringID );
					
					// Check the result.
					if ( name == sStringID )
					{
						// Leave name as set initially.
						name = base.Name;
					}
				}
			}
			catch
			{
				// Return the default drilldown name.
				name = base.Name;
			}

			return name;
		}

		private string cacheName		= null;
		private string myTarget;
		private string myParameterString;
	}
}
