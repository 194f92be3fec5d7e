namespace Brareza.NS.StandardItems.SiteServer.DataAccessLayer
{
    using System;
    using System.Collections.Generic;
    using Brareza.Database.DataAccessLayer;
    using Brareza.Database.DataAccessLayer.Attributes;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.DataAccessLayer;
    using Brareza.NS.ItemManagement;
    using Brareza.NS.StandardItems;
    using Brareza.NS.StandardItems.SiteServer;

    /// <summary>
    /// Column numbers set the order in which result set columns are mapped to fields, so they must
    /// match the stored procedure output.
    /// </summary>
    public class SiteServiceRow
    {
        [ColumnNumber(0)]
        public Guid SiteServiceId;
        [ColumnNumber(1)]
        public Guid SiteServiceResourceTypeId;
        [ColumnNumber(2)]
        public Guid SiteServerId;
        [ColumnNumber(3)]
        public string SiteServerIP;
        [ColumnNumber(4)]
        public string SiteServerHostName;
        [ColumnNumber(5)]
        public string SiteServerDNSSuffix;
    }

    public class SiteServerSiteMapRow
    {
        [ColumnNumber(0)]
        public Guid SiteServerId;
        [ColumnNumber(1)]
        public Guid SiteId;
    }

    public class ResourceTargetSiteAssignmentRow
    {
        [ColumnNumber(0)]
        public Guid ResourceTargetId;
        [ColumnNumber(1)]
        public Guid SiteId;
    }

    public class ResourceTargetSiteServerAssignmentRow
    {
        [ColumnNumber(0)]
        public Guid ResourceTargetId;
        [ColumnNumber(1)]
        public Guid SiteServerId;
    }

    public class PotentialSiteServerRow
    {
        [ColumnNumber(0)]
        public Guid ComputerId;
    }

    public class PotentialServiceControllerRow
    {
        [ColumnNumber(0)]
        public Guid ComputerId;
        [ColumnNumber(1)]
        public Guid ServiceControllerId;
    }

    /// <summary>
    /// Declares stored procedure calls; the method names match the procedure names and the return
    /// shapes match the row types above.
    /// </summary>
    public abstract class SiteServerDAL : DataAccessLayer<SiteServerDAL>
    {
        /// <summary>
        /// spGetManualSiteServerSiteAssignments
        /// Retrieves all the potential manual site server site assignments for all sites.
        /// </summary>
        public abstract TypedRecordset<SiteServerSiteMapRow> spGetManualSiteServerSiteAssignments();

        /// <summary>
        /// spGetManualResourceTargetSiteAssignments
        /// Retrieves all the manual resource target site assignments for all sites.
        /// </summary>
        public abstract TypedRecordset<ResourceTargetSiteAssignmentRow> spGetManualResourceTargetSiteAssignments();

        /// <summary>
        /// spGetManualResourceTargetSiteServerAssignments
        /// Retrieves all the manual resource target site server assignments for all sites.
        /// </summary>
        public abstract TypedRecordset<ResourceTargetSiteServerAssignmentRow> spGetManualResourceTargetSiteServerAssignments();

        /// <summary>
        /// spGetSiteServices
        /// Retrieves all the Site Services
        /// </summary>
        public abstract TypedRecordset<SiteServiceRow> spGetSiteServices();

        /// <summary>
        /// spGetPotentialSiteServiceComputers
        /// Returns a list of all computers that are potential site servers in relation to 
        /// a given site service controller
        /// </summary>
        /// <param name="siteServiceControllerId"></param>
        public abstract TypedRecordset<PotentialSiteServerRow> spGetPotentialSiteServiceComputers(Guid siteServiceControllerId);

        /// <summary>
        /// spGetPotentialSiteServicesForComputers
        /// Returns a list of all site services that are potential candidates for a list of computers.
        /// </summary>
        /// <param name="computerResources"></param>
        [CallingConventionByDelimitedList(50)]
        public abstract TypedRecordset<PotentialServiceControllerRow> spGetPotentialSiteServicesForComputers(IList<Guid> computerResources);

        /// <summary>
        /// spGetExistingSiteServiceOnComputer
        /// Returns the Site Service that is owned by a computer
        /// </summary>
        /// <param name="computerId"></param>
        /// <param name="resourceTypeId"></param>
        /// <param name="siteServiceId"></param>
        public abstract void spGetExistingSiteServiceOnComputer(Guid computerId, Guid resourceTypeId, out Guid? siteServiceId);

        /// <summary>
        /// This method takes a list of site service guids and returns back the subset that are allowed to check into the database for authentication purposes.
        /// </summary>
        /// <param name="services">The guids of the services to check.</param>
        /// <param name="siteServiceControllerId">The guid of the service controller managing these services.</param>
        /// <returns>List containing the guids of the services allowed to check in.</returns>
        [CallingConventionByDelimitedList(50)]
        public abstract List<Guid> spCheckSiteServicesActive(IList<Guid> services, Guid siteServiceControllerId);

        /// <summary>
        /// Takes no arguments and returns a single guid.
        /// </summary>
        public abstract Guid spGetNSAgentGuid();
    }
}
