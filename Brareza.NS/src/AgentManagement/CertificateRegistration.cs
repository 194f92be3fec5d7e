/*
 * Persists an agent's certificate registration as an item. Properties hold the resource, parent,
 * scope, thumbprint and certificate details, and the load, save and delete hooks move them to and
 * from the database through CertificateRegistrationDal. Deleting a registration whose scope is not
 * temporary also reverts the certificate request on its parent package and invalidates the
 * distributer's data for that package. The item removes the standard actions from its context menu
 * and reports that its delete and move menus are not shown.
 */
using System;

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
    /// Item that represents a certificate registered for an agent.
    /// </summary>
    /// 
    [Serializable]
    [System.Runtime.InteropServices.Guid("8DC66B2A-E8B1-4219-A056-7F13F5ADD702")]
    public class CertificateRegistration : Brareza.NS.ItemManagement.Item, Brareza.NS.ItemManagement.IItemPresentation
    {
        private Guid m_guidResource = Guid.Empty;
        private Guid m_guidParent = Guid.Empty;
        private string m_sScope = String.Empty;
        private string m_sThumbprint = String.Empty;
        private string m_sSerialNumber = String.Empty;
        private string m_sSubjectDN = String.Empty;
        private string m_sIssuer = String.Empty;
        /// <summary>
        /// Starts as the UTC time at which the instance was created, and OnLoad does not read an
        /// expiration back, so a loaded item keeps this value unless it is set.
        /// </summary>
        private DateTime m_tmExpirationDate = DateTime.UtcNow;
        /// <summary>
        /// Raw certificate bytes, null until set, and passed to the save call as they stand.
        /// </summary>
        private byte[] m_arCertificateData;

        /// <summary>
        /// Holds the same GUID value as the class's Guid attribute, written here in lower case.
        /// </summary>
        public static readonly System.Guid ItemCertificateRegistrationGuid = new System.Guid("{8dc66b2a-e8b1-4219-a056-7f13f5add702}");

        #region Properties

        /// <summary>
        /// Gets or sets the GUID of the associated Resource item.
        /// </summary>
        public System.Guid ResourceGuid
        {
            get { return m_guidResource; }
            set { m_guidResource = value; }
        }

        public System.Guid ParentGuid
        {
            get { return m_guidParent; }
            set { m_guidParent = value; }
        }

        public string Scope
        {
            get { return m_sScope; }
            set { m_sScope = value; }
        }

        public string Thumbprint
        {
            get { return m_sThumbprint; }
            set { m_sThumbprint = value; }
        }

        public string SerialNumber
        {
            get { return m_sSerialNumber; }
            set { m_sSerialNumber = value; }
        }

        public string SubjectDN
        {
            get { return m_sSubjectDN; }
            set { m_sSubjectDN = value; }
        }

        public string Issuer
        {
            get { return m_sIssuer; }
            set { m_sIssuer = value; }
        }

        public DateTime ExpirationDate
        {
            get { return m_tmExpirationDate; }
            set { m_tmExpirationDate = value;}
        }

        public byte[] CertificateData
        {
            get { return m_arCertificateData; }
            set { m_arCertificateData = value; }
        }

        #endregion

        #region Constructors

        public CertificateRegistration()
        {
        }
        #endregion

        #region Item overrides

        protected override void OnLoad()
        {
            base.OnLoad();

            // Load the CertificateRegistrationRow.
            CertificateRegistrationRow cert = DataAccessLayer<CertificateRegistrationDal>.Instance.spCertificateRegistrationGet( this.Guid, null);

            // Only these four values are copied from the row, so serial number, subject, issuer,
            // expiration and certificate data keep their field initial values after a load.
            ResourceGuid = cert.resourceId;
            Scope = cert.Scope;
            Thumbprint = cert.ThumbPrint;
            ParentGuid = cert.parentGuid;
        }

        protected override void OnSave(bool bExistingItem)
        {
            // The base save runs before the database write, and all ten values are passed from the
            // current in-memory properties, including any that OnLoad left at their initial
            // values.
            base.OnSave(bExistingItem);

            // Save the item to the database.
            DataAccessLayer<CertificateRegistrationDal>.Instance.spCertificateRegistrationSave(
                Guid,
                ResourceGuid,
                ParentGuid,
                Scope,
                Thumbprint,
                SerialNumber,
                SubjectDN,
                Issuer,
                ExpirationDate,
                CertificateData);

        }

        protected override void OnDelete()
        {
            // Stays empty for temporary-certificate scopes, which skips the package rollback
            // below.
            Guid parentGuid = Guid.Empty;
            if( ! Brareza.NS.Security.Cryptography.AgentCertificateManager.IsScopeOfTemporaryCertificate( Scope ) )
            {
                // The lookup is keyed by this registration's Guid, so it runs before the
                // registration is deleted.
                parentGuid = DataAccessLayer<CertificateRegistrationDal>.Instance.spCertificateRegistrationGetParentPackage( Guid );
            }

            // Removes the registration using both its Guid and its scope.
            DataAccessLayer<CertificateRegistrationDal>.Instance.spCertificateRegistrationDelete(Guid, Scope);

            // An empty Guid here, from a temporary scope or from a lookup that found no package,
            // means no package state is touched.
            if( parentGuid != Guid.Empty )
            {
                // Reverts the package's request for this resource, passing the per-client
                // certificate count. It then invalidates the package and the certificate entry
                // keyed by the ParentGuid property.
                DataAccessLayer<CEMPackageRegistrationDal>.Instance.spCEMPackageRegistrationRevertCertificateRequest(parentGuid, ResourceGuid, AgentCertificateDistributer.CertificatesPerClient );
                AgentCertificateDistributer.InvalidatePackage(parentGuid);
                AgentCertificateDistributer.InvalidateCertificate(ParentGuid);
            }

            // The base delete runs last, after the database and distributer updates.
            base.OnDelete();
        }

        public override void GetContextMenuForItemActions(Brareza.NS.ItemManagement.ContextMenu menu)
        {
            base.GetContextMenuForItemActions(menu);

            // Strips the standard item actions from the menu that the base class built, leaving
            // any other entries in place.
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
        /// Both overrides return false unconditionally, so this item does not offer the delete and
        /// move menus.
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
