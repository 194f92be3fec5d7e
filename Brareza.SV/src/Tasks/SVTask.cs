using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Licensing;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.SV.Constants;

namespace Brareza.SV.Tasks
{	
	/// <summary>
	/// Item type for a task that delivers a virtual software package; the Guid attribute is this
	/// type's fixed identity.
	/// </summary>
	[Serializable, Guid("289C4D63-6E4C-4DD7-AE34-669AE763C729")]
	public class SVTask: AdvertisementItem
	{
        private Guid m_packageGuid;
        private SVSettings m_Settings;

        /// <summary>
        /// Task options kept as flags; OnToXml stores them as their integer value and OnFromXml
        /// reads that integer back.
        /// </summary>
        public SVSettings Settings
        {
            get
            {
                return m_Settings;
            }
            set
            {
                m_Settings= value;
            }
        }

		public Guid PackageGuid
		{
			get
			{
				return m_packageGuid;				
			}
			set
			{
				m_packageGuid = value;
			}
		}

        /// <summary>
        /// Held in a field that OnToXml does not write, so it is not carried through the item XML.
        /// </summary>
        public bool RecurringSchedule
        {
            get
            {
                return m_bRecurringSchedule;
            }
            set
            {
                m_bRecurringSchedule = value;
            }
        }

		public bool WakeOnLAN
		{
			get
			{
				return m_bWakeOnLAN;
			}
			set
			{
				m_bWakeOnLAN = value;
			}
		}

		public bool Tickle
		{
			get
			{
				return m_bTickle;
			}
			set
			{
				m_bTickle = value;
			}
		}

		/// <summary>
		/// Held in a field that OnToXml does not write, so it is not carried through the item XML.
		/// </summary>
		public bool Snapshot
		{
			get
			{
				return m_bSnapshot;
			}
			set
			{
				m_bSnapshot = value;
			}
		}

        /// <summary>
        /// If true, xml is cached when saved and no client configuration transform is done at poll-time
        /// for this item.  If client configuration needs to be done at poll-time, return false here.
        /// Note that although the property is virtual, it's not meant to be overridden in derived items.
        /// If the property causes wrong behaviour, fix it -- don't override it.
        /// </summary>
        public override bool CacheConfigXml
        {
            // Looks up the product licence on every read, so caching can change when the licence
            // status changes.
            get
            {
				ILicensingPolicy policy = LicensingPolicyManager.GetLicensingPolicy(Guids.Product);                
                // Any status other than VALID turns off caching, which leaves configuration to be
                // built per client at poll time.
                if (policy.Status == E_LP_STATUS.VALID)
                    return true;

                return false;
            }
        }

		public override string GetUrl(System.Collections.Hashtable args)
		{
			// The item Guid in the query string tells the page which task to load.
			return "Brareza.SV.Web/SVTaskUI.aspx?Guid=" + this.Guid.ToString();
		}
        
        bool m_bRecurringSchedule = false;
		bool m_bWakeOnLAN = false;
		bool m_bTickle = false;
		bool m_bSnapshot = false;

		public SVTask()
		{
			this.Name = "New Virtual Software Task";
		}

		/// <summary>
		/// Called when the item is being constructed from XML.
		/// </summary>
		/// <param name="itemNode">The item XML node.</param>
		override protected void OnFromXml(XmlNode itemNode)
		{
			// The base class reads its shared fields first; the task's own fields are read below.
			base.OnFromXml(itemNode);

			try
			{
				string strPkgGuid = XmlUtils.GetXmlNodeText(itemNode, "//SVTask/SVPackageGuid");
				if(strPkgGuid != string.Empty)
				{
					PackageGuid = new Guid(strPkgGuid);
				}

				// An absent Settings node gives an empty string, which makes int.Parse throw into
				// the catch below and skips the fields after it.
				int intSettings = int.Parse(XmlUtils.GetXmlNodeText(itemNode, "//SVTask/Settings", ""));

				// The flags are reset before the stored bits are applied, so no earlier value is
				// kept.
				Settings = SVSettings.None;
				Settings |= (SVSettings) intSettings;

				string strTickle = XmlUtils.GetXmlNodeText(itemNode, "//tickle");
				// An empty or absent node keeps the field's current value; text other than True or
				// False makes bool.Parse throw into the catch.
				if(strTickle != null && (! strTickle.Equals("")))
				{
					Tickle = bool.Parse(strTickle);
				}

				string strWakeOnLAN = XmlUtils.GetXmlNodeText(itemNode, "//wakeOnLAN");
				if(strWakeOnLAN != null && (! strWakeOnLAN.Equals("")))
				{
					WakeOnLAN = bool.Parse(strWakeOnLAN);
				}
			}
			catch(Exception ex)
			{
				EventLog.ReportException("Invalid PackageGuid", ex);
			}
		}

		/// <summary>
		/// Called when the item is asked to serialize itself into XML.
		/// </summary>
		/// <param name="xmlBuilder">The XmlTextWriter to serialize with.</param>
		override protected void OnToXml(XmlTextWriter xmlBuilder)
		{
			// The base class writes its shared XML first; these elements follow it in the same
			// item node.
			base.OnToXml(xmlBuilder);

			xmlBuilder.WriteElementString("wakeOnLAN", m_bWakeOnLAN.ToString());
			xmlBuilder.WriteElementString("tickle", m_bTickle.ToString());

			// Settings is written as an integer, so the numbers of existing flag values must not
			// change.
			xmlBuilder.WriteStartElement("SVTask");
			xmlBuilder.WriteElementString("SVPackageGuid", m_packageGuid.ToString("D"));			
			xmlBuilder.WriteElementString("Settings", ((int) Settings).ToString());		
			xmlBuilder.WriteEndElement();
				
		}
        

    /// <summary>
		/// This method is called when building the client manifest for this item for "delivery" to a client machine.
		/// The method should determine if and how the item has been modified for that particular client machine.  The
		/// second phase should occur within this method as well.  The configuration XML (second phase) should
		/// reflect the client-specific transforms discovered here.  Implementations should call base.OnBuildClientConfigXml.
		/// </summary>
		public override void OnBuildClientConfigXml2(Guid resourceGuid, System.Xml.XmlNode requestDocumentElement, XmlTextWriter xmlBuilder)
		{
			string strDebugMsg;
            string strWarningMsg;

            try
            {
    			// The base class only writes this client's configuration after a licence is
    			// granted; if it is refused or throws, only a warning is logged and nothing is
    			// written.
    			if (LicensingPolicyManager.GetLicensingPolicy(ProductGuid).RequestLicense(resourceGuid))
				{
					strDebugMsg = String.Format("LicenseManager::RequestLicense - Granting license for Software Virtulization task (Resource: {0}, Product: {1})", resourceGuid.ToString(), Guids.Product.ToString());
					EventLog.ReportVerbose(strDebugMsg);
					base.OnBuildClientConfigXml2(resourceGuid, requestDocumentElement, xmlBuilder);
				}
				else
				{
					strWarningMsg = String.Format("The specified resource failed to obtain a license (Resource: {0}, Product {1} )",resourceGuid.ToString(), Guids.Product.ToString());
					EventLog.ReportWarning(strWarningMsg, "SVTask::OnBuildClientConfigXml2");
				}
			}
			catch(Exception e)
			{
				// Exceptions are logged rather than rethrown, so a single computer's failure does
				// not stop the manifest build.
				strWarningMsg = String.Format("The specified resource failed to obtain a license (Resource: {0}, Product {1}, Exception: {2}, Exception Type: {3} )",resourceGuid.ToString(), Guids.Product.ToString(), e.Message, e.GetType().FullName);
				EventLog.ReportWarning(strWarningMsg, "SVTask::OnBuildClientConfigXml2");
			}
		}
    }
}
