/*
 * Extends an agent install item with software installation options and a package Guid. OnFromXml
 * reads the package Guid and, when present, a softwareInstallationOptions child into the options
 * object. OnToXml writes those options back after the base output. OnSaveState and OnRestoreState
 * share one instance field, so a restore re-applies the Enabled value captured by the latest
 * OnSaveState on the same object.
 */
using System;
using System.Xml;
using Brareza.Diagnostics;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;
using System.Collections;
using Brareza.Common;
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.AgentManagement;
using Brareza.SoftwareManagement.SoftwareDelivery;

namespace Brareza.SoftwareManagement.SoftwareDelivery
{
	[Guid("04580d28-1b62-45b9-99d5-69260cd55461")]
    public class AgentSoftwareProgramAdvertisement : AgentInstall
	{
		// Constructor
		public AgentSoftwareProgramAdvertisement()
		{
		}

		protected override void OnImport(XmlNode itemNode)
		{
			base.OnImport (itemNode);
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			m_guidPackage=XmlUtils.GetXmlNodeGuid(itemNode, "packageGuid", Guid.Empty);
			// The options child is optional. When it is absent, the options keep whatever they
			// held, which is a freshly constructed SoftwareInstallationOptions on a new object.
			XmlNode nodeSoftwareInstallationOptions = itemNode.SelectSingleNode ("softwareInstallationOptions");
			if (nodeSoftwareInstallationOptions != null)
			{
				m_options.FromXml (nodeSoftwareInstallationOptions);
			}
    }
		/// <summary>
		/// Save details to XMLTextWriter
		/// </summary>
		/// <param name="xmlBuilder">The XMLTextWriter containing any XML to be saved</param>
		protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);
			m_options.ToXml (xmlBuilder, "softwareInstallationOptions");
		}

    protected override string OnGetBaseUrl(Hashtable args)
    {
      return base.OnGetBaseUrl( args );
    }

    protected override void OnGetCurrentContextMenu( System.Collections.Hashtable args, Brareza.NS.ItemManagement.ContextMenu contextMenu )
    {
	    base.OnGetCurrentContextMenu(args, contextMenu);
    }

    /// <summary>
    /// Holds Enabled between OnSaveState and OnRestoreState. On an object whose OnSaveState never
    /// ran, a restore sets Enabled to false.
    /// </summary>
    private bool enabled;
    protected override void OnSaveState( XmlTextWriter xmlBuilder )
    {
	    base.OnSaveState(xmlBuilder);
	    enabled = Enabled;
    }

    protected override void OnRestoreState( XmlElement restoreXmlElement )
    {
	    base.OnRestoreState(restoreXmlElement);
	    Enabled = enabled;
    }

		#region Members
		private SoftwareInstallationOptions m_options=new SoftwareInstallationOptions();
		private Guid m_guidPackage=Guid.Empty;
		#endregion
	}
}
