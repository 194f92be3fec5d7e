using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Guid("12A1485E-F77E-4746-9062-F9510641E5E0")]
	[Serializable()]
	public class ProgramCommandlineItem : ProgramItem,IProgramCommandline
	{
		#region Private Members
		private Guid m_guidSoftwareExecutableType = Guid.Empty;
		private GuidCollection m_gcCommandlineOptions = new GuidCollection();
		private string m_strExecutable = string.Empty;
		private System.Collections.Hashtable m_htOptionParams = new System.Collections.Hashtable();
		#endregion
		#region Public Constructor
		public ProgramCommandlineItem()
		{
		}
		#endregion
		#region Public Virtual Properties

		public virtual Guid SoftwareExecutableTypeGuid
		{
			get{return m_guidSoftwareExecutableType;}
			set{m_guidSoftwareExecutableType = value;}
		}
		public virtual string ExecutableName
		{
			get{return m_strExecutable;}
			set{m_strExecutable = value;}
		}
		public virtual GuidCollection CommandlineOptions
		{
			get{return m_gcCommandlineOptions;}
			set{m_gcCommandlineOptions = value;}
		}
		public System.Collections.Hashtable CommandlineOptionParameters
		{
			get{return m_htOptionParams;}
			set{m_htOptionParams = value;}
		}
		#endregion
		#region Public Properties
		public override string CommandLine
		{
			get
			{
				return base.CommandLine;
			}
			set
			{
				// The value is trimmed before storage, so a null value throws here.
				base.CommandLine = value.Trim();
			}
		}
		#endregion
		#region Xml Import / Export
		/// <summary>
		/// Called when reading from xml to item.
		/// </summary>
		/// <param name="itemNode">The main xml node.</param>
		protected override void OnFromXml(XmlNode itemNode)
		{
			//
			// Call the base class version first
			//
			base.OnFromXml(itemNode);

			//
			// Read in the specific elements for this item
			//
			m_guidSoftwareExecutableType = XmlUtils.GetXmlNodeGuid(itemNode,"softwareExecutableType", Guid.Empty);
			// The options collection is filled in place, not replaced. What FromXml does with
			// existing entries or a missing node depends on GuidCollection.
			m_gcCommandlineOptions.FromXml(itemNode.SelectSingleNode("commandlineOptions"));
			m_strExecutable = XmlUtils.GetXmlNodeText(itemNode,"executableName");
		}

		/// <summary>
		/// Called when writing from item to xml.
		/// </summary>
		/// <param name="xmlBuilder">The xmlbuilder being used to construct the xml output.</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			//
			// Call the base class version first
			//
			base.OnToXml(xmlBuilder);

			//
			// Write out the specific elements for this item
			//
			xmlBuilder.WriteElementString("softwareExecutableType", m_guidSoftwareExecutableType.ToString());
			m_gcCommandlineOptions.ToXml(xmlBuilder, "commandlineOptions");
			xmlBuilder.WriteElementString("executableName", m_strExecutable);
		}
		#endregion
	}
}
