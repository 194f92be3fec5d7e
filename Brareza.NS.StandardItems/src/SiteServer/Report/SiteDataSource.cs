/*
 * Builds the Site report: one row per subnet with its owner NS and the number of site servers in
 * it. Two optional parameters, a site Guid and an encompassed-subnets flag, are added to the
 * parameter collection on access and read on each run. An empty site means all subnets. Run fills
 * a new DataSet with the report table, and RunSchema adds an empty table with the same columns.
 * Both let data source exceptions through unchanged and wrap any other error in a data source
 * exception.
 */
namespace Brareza.NS.StandardItems.SiteServer.Report
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Runtime.InteropServices;
    using System.Xml;
    using Brareza.DataSource;
    using Brareza.DataSource.Exceptions;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.ItemManagement;
    using Brareza.NS.StandardItems.SiteServer;
    using Brareza.Parameters;
    using Brareza.Reporting.DataSource;
    using Brareza.Resource;
    using Brareza.Resource.StandardResources;

    /// <summary>
    /// Retrieves data for the Site report.
    /// </summary>
    [Guid("30B866C7-870F-45b1-AC81-59CD8B9BD5FC")]
    public class SiteDataSource : DataSource, IDataSnapshotable
    {

        #region Default Parameters

        /// <summary>
        /// Used to keep track of site to filter on.
        /// </summary>
        private Guid siteGuid = Guid.Empty;

        /// <summary>
        /// Used to keep track of whether to include or exclude encompassed subnets.
        /// </summary>
        private bool includeEncompassedSubnets = false;

        /// <summary>
        /// Parameter name for siteGuid.
        /// </summary>
        private readonly string siteParam = "Site";

        /// <summary>
        /// Parameter name for includeEncompassedSubnets.
        /// </summary>
        private readonly string includeEncompassedSubnetsParam = "IncludeEncompassedSubnets";

        /// <summary>
        /// Field by which data can be scoped, used for security filtering.
        /// </summary>
        private readonly string scopeField = "Subnet Guid";

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteDataSource"/> class.
        /// </summary>
        public SiteDataSource()
            : base()
        {
        }

        #region Parameters

        /// <summary>
        /// Gets the collection of parameters.
        /// </summary>
        public override ParameterCollection Parameters
        {
            get
            {
                // EnsureParameters runs on every read, so both report parameters are present again
                // even if they were removed in between.
                this.EnsureParameters();
                return this.m_parameters;
            }
        }

        /// <summary>
        /// Ensures the parameters.
        /// </summary>
        protected virtual void EnsureParameters()
        {
            // Parameters already in the collection are left as they are and only missing ones are
            // added, so values the caller set are kept.
            if (this.m_parameters == null)
                this.m_parameters = new ParameterCollection();

            // Make sure that the Site Guid parameter is present
            if (!this.m_parameters.Contains(this.siteParam))
            {
                // The site parameter is an optional, nullable Guid; leaving it null reports on all
                // subnets.
                var parameter = new Parameter();
                parameter.ParameterTypeAlias = "PType-Guid";
                parameter.Name = this.siteParam;
                parameter.Description = "Site";
                parameter.Required = false;
                parameter.Nullable = true;
                this.m_parameters.Add(parameter);
            }

            if (!this.m_parameters.Contains(this.includeEncompassedSubnetsParam))
            {
                // Optional, nullable flag; a null value counts as false when the report runs.
                var parameter = new Parameter();
                parameter.ParameterTypeAlias = "PType-Bool";
                parameter.Name = this.includeEncompassedSubnetsParam;
                parameter.Description = "Include Encompassed Subnets";
                parameter.Required = false;
                parameter.Nullable = true;
                this.m_parameters.Add(parameter);
            }
        }

        #endregion

        #region ScopingFields

        /// <summary>
        /// Gets or sets fields by which this dataset can be scoped.
        /// </summary>
        public override List<string> ScopingFields
        {
            // A new one-item list is returned on each read and the setter ignores its value, so
            // the scope is always the Subnet Guid column and edits to the returned list have no
            // effect.
            get { return new List<string> { scopeField }; }
            set { }
        }

        #endregion

        #region Run Methods

        /// <summary>
        /// Runs the query.
        /// </summary>
        public override void Run()
        {
            DataTable dataTable = null;

            try
            {
                // A new DataSet replaces the earlier results before the query runs, so a failed
                // run leaves an empty set rather than the previous data.
                m_data = new DataSet();
                dataTable = this.GetSiteReportData();
                m_data.Tables.Add(dataTable);
            }
            catch (DataSourceException)
            {
                // Data source exceptions already carry their own message and pass through
                // unwrapped; anything else is wrapped as a run exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new DataSourceRunException("An error occurred attempting to run the Site Server query.", ex);
            }
        }

        /// <summary>
        /// Runs the schema of the data source.
        /// </summary>
        public override void RunSchema()
        {
            try
            {
                m_data = new DataSet();

                // These columns, types and lengths must match those built in GetSiteReportData,
                // since this schema describes the same result.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("Subnet Guid", typeof(Guid));
                dataTable.Columns.Add("Subnet", typeof(string));
                dataTable.Columns.Add("Owner NS Guid", typeof(Guid));
                dataTable.Columns.Add("Owner NS Name", typeof(string));
                dataTable.Columns.Add("Site Server Count", typeof(long));
                dataTable.Columns.Add("_SubnetIP", typeof(string));

                dataTable.Columns["Subnet"].MaxLength = 64;
                dataTable.Columns["Owner NS Name"].MaxLength = 250;
                dataTable.Columns["_SubnetIP"].MaxLength = 32;

                m_data.Tables.Add(dataTable);
            }
            catch (DataSourceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new DataSourceSchemaException("Failed to retrieve schema information from run.", ex);
            }
        }

        #endregion

        /// <summary>
        /// Serializes this query object.
        /// </summary>
        /// <param name="xmlBuilder">The xml writer</param>
        /// <param name="nodeName">The node name of the xml element that encapsulates this query.</param>
        public override void ToXml(XmlTextWriter xmlBuilder, string nodeName)
        {
            try
            {
                // Only an empty element named nodeName is written; the site and flag values are
                // not written.
                xmlBuilder.WriteStartElement(nodeName);
                xmlBuilder.WriteEndElement();
            }
            catch (DataSourceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new DataSourceSerializationException("Failed to write the XML of the Site Server Query.", ex);
            }
        }

        /// <summary>
        /// Maps each ForwardServer Guid to its Name. If a Guid appears twice, the first row's name
        /// is kept. Errors other than data source exceptions become run exceptions.
        /// </summary>
        private IDictionary<Guid, string> GetServerData()
        {
            IDictionary<Guid, string> serverData = new Dictionary<Guid, string>();

            /* Get Forward Server Info */
            try
            {
                using (DatabaseContext dc = DatabaseContext.GetContext())
                {
                    DataTable servers = new DataTable();
                    SqlCommand command = (SqlCommand)dc.CreateCommand("SELECT [Guid], [Name] FROM ForwardServer");

                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    adapter.Fill(servers);

                    foreach (DataRow row in servers.Rows)
                    {
                        // The Guid is parsed from the column's text, so a value that is not a Guid
                        // throws and is wrapped below.
                        var guid = new Guid(row["Guid"].ToString());
                        if (!serverData.ContainsKey(guid))
                            serverData.Add(guid, row["Name"].ToString());
                    }
                }
            }
            catch (DataSourceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new DataSourceRunException("An error occurred attempting to get info on Forward Servers for the Site query.", ex);
            }

            return serverData;
        }

        private DataTable GetSiteReportData()
        {
            DataTable dataTable = null;

            try
            {
                dataTable = new DataTable();
                // m_hasData is reset on each run and set again only when at least one subnet is
                // found.
                m_hasData = false;

                if (this.Parameters != null && this.Parameters.Contains(this.siteParam))
                {
                    // A null parameter value means no site filter, so all subnets are listed.
                    object siteValue = this.GetCurrentParameterValue(this.siteParam);
                    // A non-null value is parsed through its text, so anything that is not a Guid
                    // throws FormatException, which ends up wrapped as a run exception.
                    siteGuid = siteValue == null ? Guid.Empty : new Guid(siteValue.ToString());
                }
                
                if (this.Parameters != null && this.Parameters.Contains(this.includeEncompassedSubnetsParam))
                {
                    object includeValue = this.GetCurrentParameterValue(this.includeEncompassedSubnetsParam);
                    // Convert.ToBoolean accepts "True" or "False" in any case, and other text
                    // throws and is wrapped. For example, "true" gives true and a null value gives
                    // false.
                    includeEncompassedSubnets = includeValue != null && Convert.ToBoolean(includeValue.ToString());
                }
                
                // These are the same columns as in RunSchema; _SubnetIP holds the subnet address
                // as text.
                dataTable.Columns.Add("Subnet Guid", typeof(Guid));
                dataTable.Columns.Add("Subnet", typeof(string));
                dataTable.Columns.Add("Owner NS Guid", typeof(Guid));
                dataTable.Columns.Add("Owner NS Name", typeof(string));
                dataTable.Columns.Add("Site Server Count", typeof(long));
                dataTable.Columns.Add("_SubnetIP", typeof(string));
                dataTable.Columns["Subnet"].MaxLength = 64;
                dataTable.Columns["Owner NS Name"].MaxLength = 250;
                dataTable.Columns["_SubnetIP"].MaxLength = 32;

                // With an empty site Guid every subnet is listed, otherwise only the subnets
                // assigned to the site; the flag is passed to both lookups.
                IList<SubnetResource> lsm = null;
                
                /* We know that they are all subnet resources */
                if (siteGuid == System.Guid.Empty)
                {
                    // Get all the subnets possible
                    lsm = UserData.GetAllSubnets(includeEncompassedSubnets);
                }
                else
                {
                    // Get only the subnets in the site
                    lsm = UserData.GetSubnetsAssignedToSite(this.siteGuid, includeEncompassedSubnets);
                }

                // Do we have subnets here?
                if (lsm.Count != 0)
                {
                    // Forward server names are loaded only when there are subnets to show. With no
                    // subnets, the table is returned with its columns and no rows.
                    m_hasData = true;
                    m_isRunning = true;

                    IDictionary<Guid, string> serverData = this.GetServerData();
                    long serverCount = 0;

                    foreach (SubnetResource subnet in lsm)
                    {
                        // One site server lookup runs for each subnet, and only its count is kept.
                        serverCount = UserData.GetSiteServersInSubnet(subnet.Guid, true).Count;

                        DataRow dataRow = dataTable.NewRow();
                        dataRow["Subnet Guid"] = subnet.Guid;
                        dataRow["Subnet"] = subnet.Name;
                        dataRow["Owner NS Guid"] = subnet.OwnerNSGuid;
                        // A subnet whose owner Guid has no ForwardServer row gets an empty name.
                        // For example, with owner A named NS1 and owner B missing, the two rows
                        // show NS1 and an empty string.
                        dataRow["Owner NS Name"] = serverData.ContainsKey(subnet.OwnerNSGuid) ? serverData[subnet.OwnerNSGuid] : "";
                        dataRow["Site Server Count"] = serverCount;
                        dataRow["_SubnetIP"] = subnet.SubnetIP.ToString();
                        dataTable.Rows.Add(dataRow);
                    }
                }

                return dataTable;
            }
            catch (DataSourceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new DataSourceRunException("An error occurred attempting to run the Site query.", ex);
            }

        }
    }
}
