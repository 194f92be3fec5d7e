using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// A software delivery package: where its files are, which package servers carry them, and the
	/// programs (referenced with ProgramReferenceHint) that run from it.
	/// </summary>
	[Serializable]
	[Guid("B2F903E5-D5CC-4642-AE6B-0217CA86E600")]
	public class PackageItem : ResourceItem, IPackage
	{
		public const string ProgramReferenceHint = "SWDPackage uses SWDProgram";

		private string m_version = string.Empty;
		private string m_language = string.Empty;
		private string m_location = string.Empty;
		private string m_publisher = string.Empty;
		private int m_priority;
		private string m_packageServerLocation = string.Empty;
		private bool m_statusEventsEnabled = true;
		private SourceType m_sourceType = SourceType.Unknown;
		private Guid m_sourceServer = Guid.Empty;
		private bool m_allPackageServers = true;
		private GuidCollection m_packageServerGuids = new GuidCollection();
		private PackageType m_packageType;
		private string m_originatorType = "NS";
		private int m_deleteAfterInterval;
		private string m_destinationOnClient = string.Empty;
		private string m_displayName = string.Empty;
		private string m_displayDescription = string.Empty;
		private string m_packageDirectory = string.Empty;
		private string m_packageGroupRoot = string.Empty;
		private PkgSvrAssignmentType m_assignmentType = PkgSvrAssignmentType.All;
		private bool m_autoAssignSites = true;
		private GuidCollection m_serverOrSiteGuids = new GuidCollection();

		public virtual string Version
		{
			get { return m_version; }
			set
			{
				bool changed = IsCreated && m_version != value;
				m_version = value;
				if (changed)
					OnPackageVersionChanged();
			}
		}

		public virtual string Language { get { return m_language; } set { m_language = value; } }
		public virtual string Location { get { return m_location; } set { m_location = value; } }
		public virtual string Publisher { get { return m_publisher; } set { m_publisher = value; } }
		public virtual int Priority { get { return m_priority; } set { m_priority = value; } }
		public virtual string PackageServerLocation { get { return m_packageServerLocation; } set { m_packageServerLocation = value; } }
		public virtual bool StatusEventsEnabled { get { return m_statusEventsEnabled; } set { m_statusEventsEnabled = value; } }
		public virtual SourceType SourceType { get { return m_sourceType; } set { m_sourceType = value; } }
		public virtual Guid SourceServer { get { return m_sourceServer; } set { m_sourceServer = value; } }
		public virtual bool AllPackageServers { get { return m_allPackageServers; } set { m_allPackageServers = value; } }
		public virtual GuidCollection PackageServerGuids { get { return m_packageServerGuids; } }
		public virtual PackageType PackageType { get { return m_packageType; } set { m_packageType = value; } }
		public virtual string OriginatorType { get { return m_originatorType; } set { m_originatorType = value; } }
		public virtual int DeleteAfterInterval { get { return m_deleteAfterInterval; } set { m_deleteAfterInterval = value; } }
		public virtual string DestinationOnClient { get { return m_destinationOnClient; } set { m_destinationOnClient = value; } }
		public virtual string DisplayName { get { return m_displayName; } set { m_displayName = value; } }
		public virtual string DisplayDescription { get { return m_displayDescription; } set { m_displayDescription = value; } }
		public virtual string PackageDirectory { get { return m_packageDirectory; } set { m_packageDirectory = value; } }

		/// <summary>
		/// The share root under which package servers group this package; empty for none.
		/// </summary>
		public virtual string PackageGroupRoot { get { return m_packageGroupRoot; } set { m_packageGroupRoot = value; } }

		public virtual string OriginatingServer
		{
			get { return Brareza.NS.Server.HostName; }
		}

		public virtual int OriginatorID
		{
			get { return SWDSupport.GetOriginatorID("Unnamed", Brareza.NS.Server.HostName, Configuration.Core.Settings["DbCatalog"], m_originatorType); }
		}

		/// <summary>
		/// True for a package another notification server owns and replicates here.
		/// </summary>
		public virtual bool IsReplicating
		{
			get { return OwnerNSGuid != Guid.Empty && OwnerNSGuid != Configuration.Core.NSResourceGuid; }
		}

		public GuidCollection ProgramGuids
		{
			get { return GetProgramGuids(); }
		}

		public GuidCollection GetProgramGuids()
		{
			return References[ProgramReferenceHint].ToGuidCollection();
		}

		public void AddProgramGuid(Guid programGuid)
		{
			References[ProgramReferenceHint].Add(programGuid, ProgramReferenceHint, ItemReferenceType.DependentChild);
		}

		public IProgram CreateProgram()
		{
			ProgramItem program = new ProgramItem();
			program.PackageGuid = Guid;
			return program;
		}

		/// <summary>
		/// Raised when a saved package gets a new version.
		/// </summary>
		public virtual void OnPackageVersionChanged()
		{
		}

		public void GetPackageServerAssignment(out PkgSvrAssignmentType type, out bool automaticallyAssignSites, out GuidCollection serverOrSiteGuids)
		{
			type = m_assignmentType;
			automaticallyAssignSites = m_autoAssignSites;
			serverOrSiteGuids = new GuidCollection(m_serverOrSiteGuids);
		}

		/// <summary>
		/// Sets how package servers are chosen: all of them, the given servers, or the servers of
		/// the given sites; packageServerGuids, when given, are the servers the package is on now.
		/// </summary>
		public void SetPackageServerAssignment(PkgSvrAssignmentType type, bool automaticallyAssignSites, GuidCollection serverOrSiteGuids, GuidCollection packageServerGuids = null)
		{
			m_assignmentType = type;
			m_autoAssignSites = automaticallyAssignSites;
			m_serverOrSiteGuids = serverOrSiteGuids == null ? new GuidCollection() : new GuidCollection(serverOrSiteGuids);
			m_allPackageServers = type == PkgSvrAssignmentType.All;
			if (packageServerGuids != null)
			{
				m_packageServerGuids.Clear();
				m_packageServerGuids.AddRange(packageServerGuids);
			}
		}

		/// <summary>
		/// Drops the package's data: its package server codebases, the snapshot of its files, and
		/// its source location, then saves it.
		/// </summary>
		public void CleanPackageData(PackageCleanupFlag flags)
		{
			if ((flags & PackageCleanupFlag.DeleteCodebase) != 0)
			{
				m_allPackageServers = false;
				m_packageServerGuids.Clear();
				m_serverOrSiteGuids.Clear();
			}
			if ((flags & PackageCleanupFlag.DeleteSnapshot) != 0)
				m_packageServerLocation = string.Empty;
			if ((flags & PackageCleanupFlag.DeleteLocation) != 0)
			{
				m_location = string.Empty;
				m_sourceType = SourceType.Empty;
			}
			Save();
			SWDSupport.ManageDistributionPoints(this);
		}

		public override GuidCollection GetDependentItems()
		{
			GuidCollection guids = base.GetDependentItems();
			foreach (Guid programGuid in GetProgramGuids())
				if (!guids.Contains(programGuid))
					guids.Add(programGuid);
			return guids;
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteStartElement("package");
			xmlBuilder.WriteElementString("version", m_version);
			xmlBuilder.WriteElementString("language", m_language);
			xmlBuilder.WriteElementString("location", m_location);
			xmlBuilder.WriteElementString("publisher", m_publisher);
			xmlBuilder.WriteElementString("priority", m_priority.ToString());
			xmlBuilder.WriteElementString("packageServerLocation", m_packageServerLocation);
			xmlBuilder.WriteElementString("statusEventsEnabled", m_statusEventsEnabled ? "true" : "false");
			xmlBuilder.WriteElementString("sourceType", ((int)m_sourceType).ToString());
			xmlBuilder.WriteElementString("sourceServer", m_sourceServer.ToString("B"));
			xmlBuilder.WriteElementString("allPackageServers", m_allPackageServers ? "true" : "false");
			xmlBuilder.WriteElementString("packageType", ((int)m_packageType).ToString());
			xmlBuilder.WriteElementString("originatorType", m_originatorType);
			xmlBuilder.WriteElementString("deleteAfterInterval", m_deleteAfterInterval.ToString());
			xmlBuilder.WriteElementString("destinationOnClient", m_destinationOnClient);
			xmlBuilder.WriteElementString("displayName", m_displayName);
			xmlBuilder.WriteElementString("displayDescription", m_displayDescription);
			xmlBuilder.WriteElementString("packageDirectory", m_packageDirectory);
			xmlBuilder.WriteElementString("packageGroupRoot", m_packageGroupRoot);
			xmlBuilder.WriteStartElement("packageServerAssignment");
			xmlBuilder.WriteAttributeString("type", ((int)m_assignmentType).ToString());
			xmlBuilder.WriteAttributeString("autoAssignSites", m_autoAssignSites ? "true" : "false");
			foreach (Guid guid in m_serverOrSiteGuids)
				xmlBuilder.WriteElementString("assigned", guid.ToString("B"));
			foreach (Guid guid in m_packageServerGuids)
				xmlBuilder.WriteElementString("packageServer", guid.ToString("B"));
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteEndElement();
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			XmlNode node = itemNode.SelectSingleNode("package");
			if (node == null)
				return;
			m_version = XmlUtils.GetXmlNodeText(node, "version", string.Empty);
			m_language = XmlUtils.GetXmlNodeText(node, "language", string.Empty);
			m_location = XmlUtils.GetXmlNodeText(node, "location", string.Empty);
			m_publisher = XmlUtils.GetXmlNodeText(node, "publisher", string.Empty);
			m_priority = int.Parse(XmlUtils.GetXmlNodeText(node, "priority", "0"));
			m_packageServerLocation = XmlUtils.GetXmlNodeText(node, "packageServerLocation", string.Empty);
			m_statusEventsEnabled = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(node, "statusEventsEnabled", "true"));
			m_sourceType = (SourceType)int.Parse(XmlUtils.GetXmlNodeText(node, "sourceType", "0"));
			m_sourceServer = new Guid(XmlUtils.GetXmlNodeText(node, "sourceServer", Guid.Empty.ToString()));
			m_allPackageServers = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(node, "allPackageServers", "true"));
			m_packageType = (PackageType)int.Parse(XmlUtils.GetXmlNodeText(node, "packageType", "0"));
			m_originatorType = XmlUtils.GetXmlNodeText(node, "originatorType", "NS");
			m_deleteAfterInterval = int.Parse(XmlUtils.GetXmlNodeText(node, "deleteAfterInterval", "0"));
			m_destinationOnClient = XmlUtils.GetXmlNodeText(node, "destinationOnClient", string.Empty);
			m_displayName = XmlUtils.GetXmlNodeText(node, "displayName", string.Empty);
			m_displayDescription = XmlUtils.GetXmlNodeText(node, "displayDescription", string.Empty);
			m_packageDirectory = XmlUtils.GetXmlNodeText(node, "packageDirectory", string.Empty);
			m_packageGroupRoot = XmlUtils.GetXmlNodeText(node, "packageGroupRoot", string.Empty);
			m_serverOrSiteGuids.Clear();
			m_packageServerGuids.Clear();
			XmlElement assignment = node.SelectSingleNode("packageServerAssignment") as XmlElement;
			if (assignment != null)
			{
				m_assignmentType = (PkgSvrAssignmentType)int.Parse(assignment.GetAttribute("type"));
				m_autoAssignSites = StringUtils.IsTrueText(assignment.GetAttribute("autoAssignSites"));
				foreach (XmlNode guid in assignment.SelectNodes("assigned"))
					m_serverOrSiteGuids.Add(new Guid(guid.InnerText));
				foreach (XmlNode guid in assignment.SelectNodes("packageServer"))
					m_packageServerGuids.Add(new Guid(guid.InnerText));
			}
		}
	}
}
