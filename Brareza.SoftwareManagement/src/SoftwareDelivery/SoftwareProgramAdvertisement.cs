/*
 * Extends AdvertisementItem with software installation options that travel in the item's XML as a
 * softwareInstallationOptions child element, read and written after the base item's own content.
 * The URL and context menu overrides only pass through to the base class.
 */
using System.Collections;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.ItemManagement;

namespace Brareza.SoftwareManagement.SoftwareDelivery
{
	[Guid("bc08a0b9-01dd-45fc-9ff9-3fcb9c3703aa")]
	public class SoftwareProgramAdvertisement : AdvertisementItem
	{
		
		private SoftwareInstallationOptions m_options = new SoftwareInstallationOptions();
		
		public SoftwareProgramAdvertisement() : base()
		{
		}
		
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
			XmlNode node = itemNode.SelectSingleNode("softwareInstallationOptions");

			// Without the element, m_options stays unchanged, keeping its constructed defaults or
			// earlier values.
			if( node != null )
			{
				m_options.FromXml(node);
			}
        }
        
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
			m_options.ToXml(xmlBuilder, "softwareInstallationOptions");
        }

        protected override string OnGetBaseUrl(Hashtable args)
        {
            return base.OnGetBaseUrl(args);
        }

        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            base.OnGetCurrentContextMenu(args, contextMenu);
        }
	}

}
