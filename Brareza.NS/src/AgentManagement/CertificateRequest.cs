/*
 * Represents an agent's queued certificate request as an item whose properties mirror one row of
 * the certificate request queue: package, resource, scope, computer name, IP address, company name
 * and request state. The load hook reads that row by the item's Guid, and the save hook writes all
 * seven values back. The delete hook removes the row before the base delete. As for certificate
 * registrations, the standard context-menu actions and the delete and move menus are suppressed.
 */
using System;
using System.Net;

using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.Logging;

using Brareza.NS.AgentManagement.DataAccessLayer;

namespace Brareza.NS.AgentManagement
{
    /// <summary>
    /// Item that represents a queued certificate request of an agent.
    /// </summary>
    /// 
    [Serializable]
    [System.Runtime.InteropServices.Guid("021F8B47-E481-46b7-9B86-8F3BF9EFA014")]
    public class CertificateRequest : Brareza.NS.ItemManagement.Item, Brareza.NS.ItemManagement.IItemPresentation
    {
        private Guid m_guidResource = Guid.Empty;
        private Guid m_guidPackage = Guid.Empty;
        /// <summary>
        /// The text fields start empty rather than null, but their setters accept any value,
        /// including null, without checks.
        /// </summary>
        private string m_sScope = String.Empty; 
        private string m_sComputerName = String.Empty;
        private string m_sIPAddress = String.Empty;
        private string m_sCompanyName = String.Empty;
        /// <summary>
        /// Request state is a plain integer with no range check here, so it starts at 0 and is
        /// stored and loaded unchanged.
        /// </summary>
        private int m_nRequestState;

        #region Properties

        /// <summary>
        /// Gets or sets the GUID of the associated Resource item.
        /// </summary>
        public System.Guid ResourceGuid
        {
            get { return m_guidResource; }
            set { m_guidResource = value; }
        }

        public System.Guid PackageGuid
        {
            get { return m_guidPackage; }
            set { m_guidPackage = value; }
        }

        public string Scope
        {
            get { return m_sScope; }
            set { m_sScope = value; }
        }

        public string ComputerName
        {
            get { return m_sComputerName; }
            set { m_sComputerName = value; }
        }

        public string IPAddress
        {
            get { return m_sIPAddress; }
            set { m_sIPAddress = value; }
        }

        public string CompanyName
        {
            get { return m_sCompanyName; }
            set { m_sCompanyName = value; }
        }

        public int RequestState
        {
            get { return m_nRequestState; }
            set { m_nRequestState = value; }
        }

        
        #endregion

        #region Constructors

        public CertificateRequest()
        {
        }
        #endregion

        #region Item overrides

        protected override void OnLoad()
        {
            // The base load runs first, and then every property is overwritten from the queue row
            // found by this item's Guid.
            base.OnLoad();

            // Load the CertificateRequestQueueItemRow.
            CertificateRequestQueueItemRow queueItem = DataAccessLayer<CertificateRequestQueueDal>.Instance.spCertificateRequestQueueLoad( this.Guid );

            PackageGuid = queueItem.PackageGuid;
            ResourceGuid = queueItem.ResourceGuid;
            Scope = queueItem.Scope;
            ComputerName = queueItem.ComputerName;
            IPAddress = queueItem.IPAddress;
            CompanyName = queueItem.CompanyName;
            RequestState = queueItem.RequestState;
        }

        protected override void OnSave(bool bExistingItem)
        {
            // The base save runs first, and then the queue row is written from all seven
            // properties, keyed by the item's Guid, with the values passed as they stand and no
            // validation.
            base.OnSave(bExistingItem);

            // Save the item to the database.
            DataAccessLayer<CertificateRequestQueueDal>.Instance.spCertificateRequestQueueSave(
                Guid,
                PackageGuid,
                ResourceGuid,
                Scope,
                ComputerName,
                IPAddress,
                CompanyName,
                RequestState);
        }

        protected override void OnDelete()
        {
            // Unlike deleting a certificate registration, deleting a request touches only its
            // queue row, so no package state is reverted.
            DataAccessLayer<CertificateRequestQueueDal>.Instance.spCertificateRequestQueueDel(Guid);
            base.OnDelete();
        }

        public override void GetContextMenuForItemActions(Brareza.NS.ItemManagement.ContextMenu menu)
        {
            base.GetContextMenuForItemActions(menu);

            // Removes the standard item actions from the base menu, using the same list as
            // certificate registrations.
            menu.PurgeUnwantedMenuItem(Item.ItemEnableDisableContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemViewAsXMLContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemPropertiesContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemDeleteContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemCloneContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemMoveContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemRenameContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemOpenContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemOpenInNewWindowContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemSecurityContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemExportContextMenuGuid);
            menu.PurgeUnwantedMenuItem(Item.ItemMoveContextMenuGuid);
        }

        /// <summary>
        /// Returning false hides the delete and move menus for queued requests.
        /// </summary>
        public override bool CanShowDeleteMenu()
        {
            return false;
        }

        public override bool CanShowMoveMenu()
        {
            return false;
        }
        #endregion
    }
}
