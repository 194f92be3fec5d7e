using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.DataSource;
using Brareza.DataSource.Exceptions;
using Brareza.Interop;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.SiteServer.PackageServer;
using Brareza.NS.StandardItems.SiteServer.Resources;
using Brareza.NS.Utilities;
using Brareza.Parameters;
using Brareza.Reporting.DataSource;
using Brareza.Resource;
using Brareza.Resource.StandardResources;

namespace Brareza.NS.StandardItems.SiteServer.Report
{
    /// <summary>
    /// Summary description for Sites with Package Servers DataSource.
    /// </summary>
    [Guid("FA7BBAD5-20BE-4b48-82D9-633A151B698E")]
    public class SitePSDataSource : Brareza.Reporting.DataSource.DataSource
    {
        /// <summary>
        /// Resource strings for the parameter descriptions are loaded through this manager.
        /// </summary>
        private BrarezaResourceManager rm = new BrarezaResourceManager(typeof(SitePSDataSource));

        // All Package Servers query guid
        private Guid allPackageServersQuery = new Guid("527e36d3-ef0a-453c-bcb1-637948afa5ac");

        public SitePSDataSource()
        {
        }

        #region DataSource Member Overrides

        /// <summary>
        /// Parameters for this DataSource.  This demonstrates how you can override the Parameters property
        /// to add default parameters or restrictions.
        /// </summary>
        public override Brareza.Parameters.ParameterCollection Parameters
        {
            get
            {
                // Make sure all the parameters required for this data source are available
                EnsureParameters();

                return m_parameters;
            }
        }

        /// <summary>
        /// Overrides the base class ScopingFields property get method.
        /// This returns a string array containing the desired scoping fields.
        /// To disable the scoping fields, remove the contents of the string array.
        /// </summary>
        public override List<string> ScopingFields
        {
            get
            {
                return new List<string>(new string[] { "Site Guid" });
            }
            set
            {
                //Ignore
            }
        }

        /// <summary>
        /// The report also needs the all-package-servers query item, so a missing item makes the
        /// data source unable to run and logs a warning.
        /// </summary>
        public override bool CanRun
        {
            get
            {
                // first check if the user has sufficient permissions to conduct this report
                bool canRun = base.CanRun;

                if (canRun)
                {
                    // Make sure the query that retrieves all Package Servers currently exists.  It
                    // is referenced from our DataSource, making it a dependant DataSource.
                    canRun = Item.ItemExists(allPackageServersQuery);
                    if (!canRun)
                        EventLog.ReportWarning(String.Format("The DataSource could not run due to a missing dependent DataSource. [{0}]", allPackageServersQuery.ToString()));
                }

                return canRun;
            }
        }

        /// <summary>
        /// Method to execute this DataSource.
        /// </summary>
        public override void Run()
        {
            try
            {
                // Call RunSchema() here to create the DataSet we return with our data and input our schema into it
                RunSchema();

                // Temp result one
                // Grab all package Servers
                // Result is a table with 1 column - PackageServerGuid
                IDataSourceManagementItem previousResult = null;
                // Holds every package server Guid returned by the dependent query, and is later
                // searched once for each site server.
                DataTable tempOneResult = new DataTable("PackageServers");
                tempOneResult.Columns.Add("PackageServerGuid", typeof(Guid));
                // This table is added after the result table, so the final output stays at
                // Tables[0].
                m_data.Tables.Add(tempOneResult);

                previousResult = Item.GetItem(allPackageServersQuery) as IDataSourceManagementItem;

                object ObjParamValue;
                DataSet tempOneDS;
                DataRow tempOneRow;

                if (previousResult != null)
                {
                    // Run the data source with our given parameters.
                    if (previousResult.DataSource != null)
                    {
                        // If constrained parameter is passed here, set and pass it.
                        if (Parameters != null && Parameters.Contains("Constrained") && 
                            previousResult.DataSource.Parameters != null && previousResult.DataSource.Parameters.Contains("Constrained"))
                        {
                            // The caller's Constrained value is copied into the dependent data
                            // source in both its Parameters and its ParameterValues, so that
                            // source runs under the same constraint.
                            ObjParamValue = GetCurrentParameterValue(Parameters, ParameterValues,
                                "Constrained", TestMode);
                            previousResult.DataSource.Parameters["Constrained"].Value = ObjParamValue;

                            if (previousResult.DataSource.ParameterValues.Contains("Constrained"))
                                previousResult.DataSource.ParameterValues["Constrained"] = ObjParamValue;
                            else
                                previousResult.DataSource.ParameterValues.Add("Constrained", ObjParamValue);
                        }

                        if (previousResult.DataSource.CanRun)
                        {
                            previousResult.DataSource.Run();

                            tempOneDS = previousResult.DataSource.Results;
                            // When the dependent source returns no table, tempOneResult stays
                            // empty and every site ends up with a count of 0.
                            if (tempOneDS != null && tempOneDS.Tables.Count > 0)
                            {
                                foreach (DataRow childRow in tempOneDS.Tables[0].Rows)
                                {
                                    tempOneRow = tempOneResult.NewRow();
                                    // Only each row's _ItemGuid is kept; it is the package
                                    // server's item Guid.
                                    tempOneRow[0] = childRow["_ItemGuid"];
                                    tempOneResult.Rows.Add(tempOneRow);
                                }
                            }
                        }
                    }

                }

                // Get all sites
                IList<SiteResource> sites = UserData.GetAllSites();

                // Temp Result Two
                DataTable tempTwoResult = new DataTable("SitesWithServers");
                tempTwoResult.Columns.Add("SiteGuid", typeof(Guid));
                tempTwoResult.Columns.Add("SiteName", typeof(string));
                tempTwoResult.Columns.Add("Found", typeof(int));
                tempTwoResult.Columns["SiteName"].MaxLength = 500;
                m_data.Tables.Add(tempTwoResult);

                IList<Guid> list;
                int foundSiteServersInSite;
                DataRow[] foundSiteServerRows;
                DataRow tempTwoRow;

                foreach (SiteResource site in sites)
                {
                    // For each site, get the site servers and count the number we can find.
                    list = UserData.GetSiteServerGuidsInSite(site.Guid);

                    foundSiteServersInSite = 0;


                    foreach (Guid psGuid in list)
                    {
                        // Counts how many of this site's servers are package servers, for example
                        // 3 site servers of which 2 appear in tempOneResult gives Found = 2.
                        foundSiteServerRows = tempOneResult.Select(String.Format("PackageServerGuid = '{0}'", psGuid.ToString()));
                        if (foundSiteServerRows != null && foundSiteServerRows.Length > 0)
                            foundSiteServersInSite++;
                    }

                    tempTwoRow = tempTwoResult.NewRow();
                    tempTwoRow[0] = site.Guid;
                    tempTwoRow[1] = site.Name;
                    tempTwoRow[2] = foundSiteServersInSite;
                    tempTwoResult.Rows.Add(tempTwoRow);
                }


                // Get the scoping parameter
                bool scop = false;
                // Containing defaults to false, which returns sites with no package servers; true
                // returns sites with at least one.
                if (Parameters != null && Parameters.Contains("Containing"))
                    scop = Convert.ToBoolean(GetCurrentParameterValue("Containing").ToString());

                // Query the found counts from Temp Result Two, to filter out or include those sites
                // that are bound to the scoping site.
                DataRow[] foundPackageServerRows = tempTwoResult.Select(String.Format("Found {0} 0", 
                    scop ? ">" : "="));

                // Select those specific rows and build the final result.
                DataRow finalRow;
                foreach (DataRow foundRow in foundPackageServerRows)
                {
                    // Copies by column position into the schema table, so the column order set in
                    // RunSchema must match the order in tempTwoResult.
                    finalRow = m_data.Tables[0].NewRow();
                    finalRow[0] = foundRow[0];
                    finalRow[1] = foundRow[1];
                    finalRow[2] = foundRow[2];
                    m_data.Tables[0].Rows.Add(finalRow);
                }
            }
            catch (DataSourceException)
            {
                // Data source exceptions pass through unchanged, and any other exception is
                // wrapped so callers only see DataSourceException types.
                throw;
            }
            catch (Exception ex)
            {
                throw new DataSourceRunException("An error occurred attempting to run the Sites with Package Servers DataSource.", ex);
            }
        }

        /// <summary>
        /// Method to Run the schema for this DataSource.  Essentially we create a DataTable and
        /// add it to our m_data DataSet with a DataColumn for each column of the DataSource.
        /// </summary>
        public override void RunSchema()
        {
            try
            {
                // Replaces any earlier results, so every Run starts from an empty DataSet whose
                // first table is the report table.
                m_data = new DataSet();

                DataTable dataTable1 = new DataTable();
                dataTable1.Columns.Add("Site Guid", typeof(Guid));
                dataTable1.Columns.Add("Site", typeof(string));
                // This column is typed long although Found is an int, and the value is widened
                // when the row is copied.
                dataTable1.Columns.Add("Package Server Count", typeof(long));
                dataTable1.Columns["Site"].MaxLength = 500;
                m_data.Tables.Add(dataTable1);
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

        /// <summary>
        /// This writes our custom DataSource out to XmlBuilder (which will be the Oql/Xml view
        /// of your DataSouce.
        /// This DataSource does not have any custom data to serialize and does not support a
        /// custom Xml/Oql view.
        /// </summary>
        /// <param name="xmlBuilder"></param>
        /// <param name="nodeName"></param>
        public override void ToXml(System.Xml.XmlTextWriter xmlBuilder, string nodeName)
        {
            try 
            {
                // Add reference to the DataSource containingItem
                if (ContainingItem != null)
                {
                    ManagementItem mi = ContainingItem as ManagementItem;
                    if(mi != null)
                    {
                        // Clearing before adding keeps exactly one "related datasource" reference
                        // even when the source is serialized more than once.
                        mi.References.ClearReferences("related datasource");

                        mi.References.Add(allPackageServersQuery, "related datasource", ItemReferenceType.RelatedChild);
                    }
                }

                xmlBuilder.WriteStartElement(nodeName);
                // An empty element is written because this source has no custom settings to
                // serialize.
                xmlBuilder.WriteEndElement();
            }
            catch (DataSourceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new DataSourceSerializationException("Failed to write XML for Sites with Package Servers DataSource.", ex);
            }
        }


        #endregion

        /// <summary>
        /// Ensures that the parameters for this DataSource are valid.
        /// </summary>
        protected virtual void EnsureParameters()
        {
            // Parameters that already exist are left unchanged, so values a caller has set survive
            // repeated calls through the Parameters getter.
            if (m_parameters == null)
                m_parameters = new ParameterCollection();

            if (!m_parameters.Contains("Constrained"))
            {
                Parameter p = new Parameter();               
                // Constrained is forwarded to the dependent package server query when that query
                // also declares it.
                p.ParameterTypeAlias = "PType-NumInt32";
                p.Name = "Constrained";
                p.Description = rm.GetString("Parameter_Constrained");
                p.Required = true;
                p.Nullable = false;
                p.DefaultValue = 0;
                p.TestValue = 0;
                p.ParameterConfigurationControlGuid = new Guid("73bded50-f1aa-4ff4-a80e-a6c9e047d472");
                m_parameters.Add(p);
            }

            if (!m_parameters.Contains("Containing"))
            {
                Parameter p = new Parameter();
                p.ParameterTypeAlias = "PType-Bool";
                p.Name = "Containing";
                p.Description = rm.GetString("Parameter_Containing");
                p.Required = true;
                p.Nullable = false;
                p.DefaultValue = false;
                p.TestValue = false;
                p.ParameterConfigurationControlGuid = new Guid("73bded50-f1aa-4ff4-a80e-a6c9e047d472");
                m_parameters.Add(p);
            }
        }
    }
}
