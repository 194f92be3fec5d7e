/*
 * Maintains the AgentSettingsUITab table from manifest element nodes: one method adds or updates
 * tabs and the other removes them. Both return at once for a null or empty node list. Otherwise
 * each reads the whole table into a DataTable and changes rows in memory, matching on each
 * element's guid attribute. It then writes the changes back with one adapter.Update through
 * SqlCommandBuilder commands and calls Commit on the admin context. Failures are logged and
 * rethrown as BrireRenException, and only the removal path is timed with CodeProfiler.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using System.Xml;

using Brareza.Database;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Installation;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.Installation
{
    ///<summary>
    /// Helper functions to assist user interface installation for Agent Settings policy
    ///</summary>
    public static class AgentSettingsPolicyHelper
    {
        /// <summary>
        /// Category name passed to CodeProfiler in UnconfigureUITabs.
        /// </summary>
        const string LogCategory = "AgentSettingsPolicyHelper";

        /// <summary>
        /// Set the Brareza Agent Settings policy tabs table
        /// </summary>
        public static void ConfigureUITabs(Guid productGuid, XmlNodeList nodeList)
        {
        
            try
            {
                // A null or empty list returns here before any database context is opened; on a
                // null list the foreach below would otherwise throw.
                if( nodeList == null || nodeList.Count == 0 )
                {
                    return;
                }

                using ( AdminDatabaseContext context = DatabaseContext<AdminDatabaseContext>.GetContext(true) )
                {
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    // The order by only sets the row order inside the DataTable, so rows[0] below
                    // is the first row with that guid in Ordinal order.
                    SqlCommand cmd = (SqlCommand)context.CreateCommand("select * from AgentSettingsUITab order by Ordinal");
                    DataTable table = new DataTable();
                    table.Locale = System.Globalization.CultureInfo.InvariantCulture;
					
                    adapter.SelectCommand = cmd;
                    adapter.Fill(table);

                    DataRow[] rows;
                    Guid guid;

                    // The builder derives the insert and update commands when Update runs, so it
                    // has to stay undisposed until then. It needs a key column in the selected
                    // table.
                    using (SqlCommandBuilder builder = new SqlCommandBuilder(adapter))
                    {


                        foreach (XmlNode node in nodeList)
                        {
                            if (node.NodeType == XmlNodeType.Element)
                            {
                                // A missing guid attribute throws a NullReferenceException and a
                                // malformed value throws a FormatException. Either one is caught
                                // below before Update runs, so no row from this list is written.
                                guid = new Guid(node.Attributes["guid"].Value);

                                string filterstr = "Guid='" + guid.ToString() + "'";
                                rows = table.Select(filterstr);

                                if (rows.Length > 0)
                                {
                                    // The type attribute is required, while controlUrl,
                                    // controlType and ordinal overwrite stored values only when
                                    // present. CreatedDate is set only on insert. A guid repeated
                                    // in the list is inserted once and then updated by later
                                    // nodes.
                                    rows[0]["Type"] = node.Attributes["type"].Value;

                                    if (node.Attributes["controlUrl"] != null)
                                        rows[0]["ControlUrl"] = node.Attributes["controlUrl"].Value;

                                    if (node.Attributes["controlType"] != null)
                                        rows[0]["ControlType"] = node.Attributes["controlType"].Value;

                                    if (node.Attributes["ordinal"] != null)
                                        rows[0]["Ordinal"] = node.Attributes["ordinal"].Value;

                                    rows[0]["ModifiedDate"] = DateTime.Now;
                                }
                                else
                                { // new row
                                    DataRow newRow = table.NewRow();
                                    newRow["Guid"] = guid;
                                    newRow["Type"] = node.Attributes["type"].Value;

                                    if (node.Attributes["controlUrl"] != null)
                                        newRow["ControlUrl"] = node.Attributes["controlUrl"].Value;

                                    if (node.Attributes["controlType"] != null)
                                        newRow["ControlType"] = node.Attributes["controlType"].Value;

                                    if (node.Attributes["ordinal"] != null)
                                        newRow["Ordinal"] = node.Attributes["ordinal"].Value;

                                    newRow["CreatedDate"] = DateTime.Now;
                                    newRow["ModifiedDate"] = DateTime.Now;
                                    table.Rows.Add(newRow);
                                }

                            }
                        }

                        adapter.Update(table);
                    }

                    // Commit is reached only after Update succeeded.
                    context.Commit();
                }
            }
            catch (Exception ex)
            {
                // log it.
                EventLog.ReportError("Failed to set the Brareza Agent Settings tabs data. " + ex.ToString(), "Agent Settings install helper");
                throw new BrireRenException("Failed to set the Brareza Agent Settings tabs data. " + ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Remove the given tabs from the Brareza Agent Settings policy tabs table
        /// </summary>
        public static void UnconfigureUITabs(Guid productGuid, XmlNodeList nodeList)
        {
            // This check sits outside both the try and the profiler, so a call with nothing to
            // remove neither logs nor is timed.
            if( nodeList == null || nodeList.Count == 0 )
            {
                return;
            }

            // The profiler wraps the try, so the timed span also covers failures that are logged
            // and rethrown.
            using( CodeProfiler profiler = CodeProfiler.StartProfiling( LogCategory, "UnconfigureUITabs" ) )
            {
                try
                {
                    using ( AdminDatabaseContext context = DatabaseContext<AdminDatabaseContext>.GetContext(true) )
                    {
                        SqlDataAdapter adapter = new SqlDataAdapter();

                        SqlCommand cmd = (SqlCommand)context.CreateCommand(
                            "select * from AgentSettingsUITab order by Ordinal" );

                        DataTable table = new DataTable();
                        adapter.SelectCommand = cmd;
                        adapter.Fill( table );

                        Guid guid;
                        DataRow[] rows;

                        using( SqlCommandBuilder builder = new SqlCommandBuilder( adapter ) )
                        {
                            foreach( XmlNode node in nodeList )
                            {
                                if( node.NodeType == XmlNodeType.Element )
                                {
                                    guid = new Guid( node.Attributes["guid"].Value );

                                    // Concatenating the Guid uses its hyphenated string form.
                                    // Select skips rows already marked deleted, so a guid repeated
                                    // in the list finds nothing the second time.
                                    string filterStr = "Guid='" + guid + "'";
                                    rows = table.Select( filterStr );

                                    if( rows.Length > 0 )
                                    {
                                        // Every matching row is marked, not only the first, so all
                                        // rows for one guid are removed. Delete only marks them,
                                        // and the SQL DELETE is sent by Update below.
                                        for( int i = 0; i < rows.Length; i++ )
                                        {
                                            rows[i].Delete();
                                        }
                                    }
                                }
                            }

                            // A guid with no stored row is skipped without notice, and if nothing
                            // matched, Update has no changes to send.
                            adapter.Update( table );
                        }

                        context.Commit();
                    }
                }
                catch( Exception ex )
                {
                    // Here the exception itself goes to ReportException and becomes the inner
                    // exception, and the message text leaves out ex.ToString().
                    EventLog.ReportException( "Failed to set the Brareza Agent Settings tabs data.",
                        ex );
                    throw new BrireRenException( "Failed to set the Brareza Agent Settings tabs data.", ex );
                }
            }
        }
    }
}
