/*
 * Report data source that lists the site servers in one subnet, each with its owner NS Guid and
 * that server's name. Reading Parameters lazily builds a single optional Guid parameter. Run calls
 * GetSubnetReportData, which reads that parameter, fetches the site servers and, only when there
 * are any, calls GetServerData to map owner Guids to names from ForwardServer. RunSchema builds
 * the same four columns with no rows, and ScopingFields points at the first of them. Every method
 * rethrows DataSourceException unchanged and wraps any other exception in a data-source-specific
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Brareza.DataSource;
using Brareza.DataSource.Exceptions;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Reporting.DataSource;
using Brareza.Resource.StandardResources;
using Brareza.Parameters;

using System.Xml;

namespace Brareza.NS.StandardItems.SiteServer.Report
{
    /// <summary>
    /// Data Source for querying Subnets on the Site Server
    /// </summary>
    [System.Runtime.InteropServices.Guid("C14719F8-9BC1-4e5e-8AF0-E211C9A3BE39")]
    public class SubnetDataSource : Brareza.Reporting.DataSource.DataSource, IDataSnapshotable
    {
        #region Private Data Members
        /// <summary>
        /// Holds the subnet to query.
        /// </summary>
        Guid subnetGuid = Guid.Empty;

        /// <summary>
        /// Used both as the parameter name in EnsureParameters and as the lookup key in
        /// GetSubnetReportData, so the two stay tied through this one field.
        /// </summary>
        private readonly string subnetParam = "SubnetGuid";
        /// <summary>
        /// Must match the "Site Server Guid" column name added in RunSchema and
        /// GetSubnetReportData, or scoping refers to a column that does not exist.
        /// </summary>
        private readonly string scopeField = "Site Server Guid";
        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor for the Data Source
        /// </summary>
        public SubnetDataSource()
        {

        }
        #endregion

        #region Overridden Properties

        /// <summary>
        /// Gets the parameters for this Data Source.
        /// </summary>
        /// <value></value>
        public override ParameterCollection Parameters
        {
            get
            {
                // Runs on every read, so the collection is created on first access and the Subnet
                // parameter is added at most once because of the Contains check.
                EnsureParameters();
                return m_parameters;
            }
        }

        /// <summary>
        /// Ensures the parameters collection.
        /// </summary>
        protected virtual void EnsureParameters()
        {
            // Create a collection if its not already there
            if (m_parameters == null)
                m_parameters = new ParameterCollection();

            // Create the parameters collection
            if (!m_parameters.Contains(subnetParam))
            {
                // Optional and nullable with a Guid.Empty default, so an unset parameter still
                // gives GetSubnetReportData a parseable value.
                Parameter subnet = new Parameter();
                subnet.ParameterTypeAlias = "PType-Guid";
                subnet.Name = subnetParam;
                subnet.Description = "Subnet";
                subnet.Required = false;
                subnet.Nullable = true;
                subnet.DefaultValue = Guid.Empty;
                subnet.TestValue = Guid.Empty;

                m_parameters.Add(subnet);
            }

        }

        #region Scoping
        
        /// <summary>
        /// Gets or sets the scoping fields.
        /// </summary>
        /// <value>
        /// An immutable list of scoping fields
        /// </value>
        /// <remarks>
        /// Set accessor is ignored.
        /// </remarks>
        public override List<string> ScopingFields
        {
            get
            {
                // A new list is built on every read, so callers that change the returned list do
                // not affect later reads.
                List<string> _scopingFields = new List<string>();
                _scopingFields.Add(scopeField);

                return _scopingFields;
            }
            // Assignments are discarded; the scope is fixed to the site server Guid column.
            set
            {
            }
        }

        #endregion
        #endregion

        #region Overridden Methods

        /// <summary>
        /// Runs the data source, the data is available in the Data property
        /// </summary>
        /// <seealso cref="DataSource.Run"/>
        public override void Run()
        {
            DataTable result = null;
            try
            {
                // Replaces any previous DataSet, so a rerun never keeps tables from an earlier
                // run.
                m_data = new DataSet();
                result = GetSubnetReportData();
                m_data.Tables.Add(result);
            }
            catch (DataSourceException)
            {
                // Rethrown as is so the caller sees the original data source exception type rather
                // than a wrapped one.
                throw;
            }
            catch (System.Exception e)
            {
                throw new DataSourceRunException("An error occurred attempting to run the Site Server query.", e);
            }
        }

        /// <summary>
        /// Builds the schema of the Site Servers in a Subnet
        /// </summary>
        /// <seealso cref="DataSource.RunSchema"/>
        public override void RunSchema()
        {
            try
            {
                m_data = new DataSet();
                DataTable dataTable = new DataTable();

                // These names, types and lengths duplicate the ones in GetSubnetReportData; a
                // change here must be made there too, or the schema and run results differ.
                dataTable.Columns.Add("Site Server Guid", typeof(Guid));
                dataTable.Columns.Add("Site Server Name", typeof(string));
                dataTable.Columns.Add("Owner NS Guid", typeof(Guid));
                dataTable.Columns.Add("Owner NS Name", typeof(string));

                dataTable.Columns["Site Server Name"].MaxLength = 250;
                dataTable.Columns["Owner NS Name"].MaxLength = 250;
                

                m_data.Tables.Add(dataTable);
            }
            catch (DataSourceException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                throw new DataSourceSchemaException("Failed to retrieve schema information from run.", e);
            }
        }

        /// <summary>
        /// Serializes its query definition as XML to the given Xml Node
        /// </summary>
        /// <param name="xmlBuilder">Node to which to write this Data Source's query definition</param>
        /// <param name="nodeName">Name you wish the node where this query definition gets output to</param>
        /// <exception cref="DataSourceSerializationException">On any error</exception>
        /// <seealso cref="DataSource.ToXml"/>
        public override void ToXml(System.Xml.XmlTextWriter xmlBuilder, string nodeName)
        {

            try
            {
                // Writes only an empty element, so the selected subnet is not stored with the
                // query definition; it comes from the parameter at run time.
                xmlBuilder.WriteStartElement(nodeName);
                xmlBuilder.WriteEndElement();
            }
            catch (Brareza.DataSource.Exceptions.DataSourceException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                throw new DataSourceSerializationException("Failed to write the XML of the Subnet Query.", e);
            }
        }

        #endregion

        #region Private Methods

        private IDictionary<Guid, string> GetServerData()
        {
            IDictionary<Guid, string> serverData = new Dictionary<Guid, string>();

            try
            {
                using (DatabaseContext dbContext = DatabaseContext.GetContext())
                {
                    DataTable dataTable = new DataTable();
                    // The cast requires the context to create a SqlCommand; any other command type
                    // raises InvalidCastException, which the general catch wraps in
                    // DataSourceRunException.
                    System.Data.SqlClient.SqlCommand sqlCmd = (System.Data.SqlClient.SqlCommand)dbContext.CreateCommand(
                        "SELECT [Guid], [Name] FROM ForwardServer");
                    System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter(sqlCmd);

                    dataAdapter.Fill(dataTable);

                    foreach (DataRow row in dataTable.Rows)
                    {
                        // The Guid is rebuilt from the column's string form before it is used as a
                        // dictionary key.
                        Guid serverGuid = new Guid(row["Guid"].ToString());

                        // If ForwardServer returns the same Guid twice, the first name read is
                        // kept and later rows are skipped instead of throwing on Add.
                        if (!serverData.ContainsKey(serverGuid))
                            serverData.Add(serverGuid, row["Name"].ToString());
                    }
                }
            }
            catch (Brareza.DataSource.Exceptions.DataSourceException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                throw new DataSourceRunException("An error occurred attempting to get info on Forward Servers for the Subnet query.", e);
            }

            return serverData;
        }

        /// <summary>
        /// Gets Subnet Report Data of the Site Servers
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DataSourceRunException">When running the Data Source fails</exception>
        private DataTable GetSubnetReportData()
        {
            DataTable dataTable = null;
            IList<ComputerResource> siteServers = null;
            IDictionary<Guid, string> serverData = null;
            try
            {
                dataTable = new DataTable();
                // Reset before the query so an empty result leaves the data source reporting no
                // data.
                m_hasData = false;

                // Get our parameters.
                if (this.Parameters != null && this.Parameters.Contains(subnetParam))
                {
                    // The parameter value goes through ToString and is parsed back; for example,
                    // the Guid.Empty default becomes "00000000-0000-0000-0000-000000000000" and
                    // parses back to Guid.Empty, while a non-Guid string throws and is wrapped
                    // below.
                    subnetGuid = new Guid(GetCurrentParameterValue(subnetParam).ToString());
                }

                // Get the Site Servers in the subnet.
                siteServers = UserData.GetSiteServersInSubnet(subnetGuid, true);

                dataTable.Columns.Add("Site Server Guid", typeof(Guid));
                dataTable.Columns.Add("Site Server Name", typeof(string));
                dataTable.Columns.Add("Owner NS Guid", typeof(Guid));
                dataTable.Columns.Add("Owner NS Name", typeof(string));

                dataTable.Columns["Site Server Name"].MaxLength = 250;
                dataTable.Columns["Owner NS Name"].MaxLength = 250;

                // Populate it
                if (siteServers.Count != 0)
                {
                    // Both flags are set only in this branch, so they stay as they were when the
                    // subnet has no site servers.
                    m_hasData = true;
                    m_isRunning = true;

                    // Queried only when there is at least one row to fill, and it opens its own
                    // database context.
                    serverData = GetServerData();

                    DataRow dataRow;
                    foreach (ComputerResource siteSvr in siteServers)
                    {
                        dataRow = dataTable.NewRow();
                        dataRow["Site Server Guid"] = siteSvr.Guid;
                        dataRow["Site Server Name"] = siteSvr.Name;
                        dataRow["Owner NS Guid"] = siteSvr.OwnerNSGuid;
                        // An owner Guid with no ForwardServer row gets an empty name rather than a
                        // null.
                        dataRow["Owner NS Name"] = serverData.ContainsKey(siteSvr.OwnerNSGuid) ? serverData[siteSvr.OwnerNSGuid] : "";

                        dataTable.Rows.Add(dataRow);
                    }
                }

                // The table is returned with its columns even when it has no rows, so Run always
                // adds exactly one table.
                return dataTable;
            }
            catch (Brareza.DataSource.Exceptions.DataSourceException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                throw new DataSourceRunException("An error occurred attempting to run the Subnet query.", e);
            }
        }
        #endregion
    }
}
