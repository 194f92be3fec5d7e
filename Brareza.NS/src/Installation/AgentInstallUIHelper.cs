/*
 * Writes installation manifest data into two admin database tables: agent locales go into
 * NSAgentLocale and installation tabs go into AgentInstallationTab. Both methods follow the same
 * path. Each reads the whole table into a DataTable through a SqlDataAdapter and changes rows in
 * memory from the element nodes of the given XmlNodeList. It then sends every change back with one
 * adapter.Update, using commands generated by a SqlCommandBuilder, and calls Commit on the
 * context. The locale method also deletes rows that a non-empty manifest no longer lists, while
 * the tab method only inserts or updates.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using System.Xml;

using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Installation;
using Brareza.NS.Logging;

namespace Brareza.NS.Installation
{
	///<summary>
	/// Helper functions to assist user interface installation for Agents 
	///</summary>
	public static class AgentInstallUIHelper
	{
		/// <summary>
		/// Set the BrarezaAgent locales table
		/// </summary>
		public static void ConfigureNSAgentLocales( Guid productGuid, XmlNodeList nodeList )
		{
        
			// Any failure, from the database or from a malformed manifest node, is logged and
			// rethrown as BrireRenException, so the caller always sees the install step fail.
			try
			{
				// Every command below is created from this context. Commit at the end is reached
				// only if the Fill, the in-memory edits and the Update before it all succeeded.
				using ( AdminDatabaseContext context = DatabaseContext<AdminDatabaseContext>.GetContext(true) )
				{
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    SqlCommand cmd = (SqlCommand)context.CreateCommand("select * from NSAgentLocale");
					DataTable table = new DataTable();
					// The invariant culture keeps the string comparisons and parsing in the Select
					// filters below independent of the machine's regional settings.
					table.Locale = System.Globalization.CultureInfo.InvariantCulture;
					
					adapter.SelectCommand = cmd;
					// Fill loads every existing row, so all matching, deleting and inserting below
					// works on this in-memory copy and nothing reaches the database until Update.
					adapter.Fill(table);

                    DataRow[] rows;
                    int localeId;

                    // The builder derives the INSERT, UPDATE and DELETE commands from the select
                    // statement when Update runs, so Update has to sit inside this using. The
                    // selected table needs a primary key or unique column for the builder to
                    // generate them.
                    using (SqlCommandBuilder builder = new SqlCommandBuilder(adapter))
                    {
                        // drop the locales that are no longer supported.
                        if( nodeList.Count > 0 )
                        {
                            // The Count guard means an empty manifest never wipes the table. For
                            // example, stored locales 1033 and 1041 against a manifest of 1033 and
                            // 1036 leave 1041 unmatched, so it is marked deleted here.
                            foreach( DataRow existingRow in table.Rows )
                            {
                                bool found = false;
                                localeId = Convert.ToInt32(existingRow["LocaleId"]);

                                foreach( XmlNode node in nodeList )
                                {
                                    // Non-element nodes such as comments are skipped. An element
                                    // without a localeId attribute throws a
                                    // NullReferenceException, and a non-numeric value throws a
                                    // FormatException; both end in the catch below.
                                    if( node.NodeType == XmlNodeType.Element &&
                                        localeId == Convert.ToInt32(node.Attributes["localeId"].Value) )
                                    {
                                        found = true;
                                    }
                                }

                                if( !found )
                                {
                                    EventLog.ReportInfo( String.Format("The NS Agent does not support {0} locale anymore, dropping it from the NSAgentLocale table", localeId) );
                                    // Delete only marks a filled row, so it stays in table.Rows
                                    // and the enumeration continues. The SQL DELETE is sent later
                                    // by adapter.Update.
                                    existingRow.Delete();
                                }
                            }
                            
                        }

                        foreach (XmlNode node in nodeList)
                        {

                            
                            if (node.NodeType == XmlNodeType.Element)
                            {
                                localeId = Convert.ToInt32(node.Attributes["localeId"].Value);

                                
                                // Select skips rows marked deleted above. In the example, 1036
                                // finds no row and is inserted, while 1033 is updated in place. A
                                // locale repeated in the manifest is inserted once and then
                                // updated by the later node, so the last nameRef wins.
                                string filterstr = "LocaleId='" + localeId.ToString() + "'";
                                rows = table.Select(filterstr);

                                if (rows.Length > 0)
                                {
                                    rows[0]["NameRef"] = node.Attributes["nameRef"].Value;
                                    // Only NameRef and ModifiedDate change on an existing row, so
                                    // CreatedDate keeps its stored value. Times come from
                                    // DateTime.Now and are local.
                                    rows[0]["ModifiedDate"] = DateTime.Now;
                                }
                                else
                                { // new row
                                    DataRow newRow = table.NewRow();
                                    newRow["LocaleId"] = localeId;
                                    newRow["NameRef"] = node.Attributes["nameRef"].Value;
                                    newRow["CreatedDate"] = DateTime.Now;
                                    newRow["ModifiedDate"] = DateTime.Now;
                                    table.Rows.Add(newRow);
                                }

                            }
                        }

                        // One call sends every insert, update and delete made above.
                        adapter.Update(table);
                    }

                    context.Commit();
                }
            }
            catch (Exception ex)
            {
                // log it.
                EventLog.ReportError("Failed to set the NS Agent Locales table. " + ex.ToString());
				throw new BrireRenException("Failed to set the NS Agent Locales table. " + ex.ToString(), ex);
            }
        }

		/// <summary>
		/// Set the BrarezaAgent installation tabs
		/// </summary>
		public static void ConfigureUITabs( Guid productGuid, XmlNodeList nodeList )
		{
        
			// This method uses the same read, edit and write sequence as the locale method, but it
			// matches rows on the tab's guid attribute and deletes nothing. Tabs missing from the
			// manifest stay in AgentInstallationTab.
			try
			{
				using ( AdminDatabaseContext context = DatabaseContext<AdminDatabaseContext>.GetContext(true) )
				{
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    SqlCommand cmd = (SqlCommand)context.CreateCommand("select * from AgentInstallationTab");
					DataTable table = new DataTable();
					table.Locale = System.Globalization.CultureInfo.InvariantCulture;
					
					adapter.SelectCommand = cmd;
					adapter.Fill(table);

                    DataRow[] rows;
					Guid guid;

                    using (SqlCommandBuilder builder = new SqlCommandBuilder(adapter))
                    {
                        foreach (XmlNode node in nodeList)
                        {
                            if (node.NodeType == XmlNodeType.Element)
                            {
                                guid = new Guid(node.Attributes["guid"].Value);

                                // Parsing into a Guid and filtering on guid.ToString() gives the
                                // filter one hyphenated form whatever brace style the manifest
                                // uses. A guid repeated in the manifest inserts one row, and later
                                // nodes then update it.
                                string filterstr = "Guid='" + guid.ToString() + "'";
                                rows = table.Select(filterstr);

                                if (rows.Length > 0)
                                {
                                    // The type attribute is required, and without it this throws
                                    // and the whole call fails. The optional attributes below
                                    // overwrite a stored value only when present, and an absent
                                    // one leaves the existing column as it was.
                                    rows[0]["Type"] = node.Attributes["type"].Value;

									if ( node.Attributes["controlUrl"] != null )
										rows[0]["ControlUrl"] = node.Attributes["controlUrl"].Value;

									if ( node.Attributes["controlType"] != null )
										rows[0]["ControlType"] = node.Attributes["controlType"].Value;

									if ( node.Attributes["ordinal"] != null )
										rows[0]["Ordinal"] = node.Attributes["ordinal"].Value;

                                    rows[0]["ModifiedDate"] = DateTime.Now;
                                }
                                else
                                { // new row
                                    DataRow newRow = table.NewRow();
                                    newRow["Guid"] = guid;
                                    newRow["Type"] = node.Attributes["type"].Value;

									// On a new row, an absent optional attribute leaves that
									// column unset in the DataRow.
									if ( node.Attributes["controlUrl"] != null )
										newRow["ControlUrl"] = node.Attributes["controlUrl"].Value;

									if ( node.Attributes["controlType"] != null )
										newRow["ControlType"] = node.Attributes["controlType"].Value;

									if ( node.Attributes["ordinal"] != null )
										newRow["Ordinal"] = node.Attributes["ordinal"].Value;

                                    newRow["CreatedDate"] = DateTime.Now;
                                    newRow["ModifiedDate"] = DateTime.Now;
                                    table.Rows.Add(newRow);
                                }

                            }
                        }

                        adapter.Update(table);
                    }

                    context.Commit();
                }
            }
            catch (Exception ex)
            {
                // log it.
                EventLog.ReportError("Failed to set the Client Installation methods tabs data. " + ex.ToString());
				throw new BrireRenException("Failed to set the Client Installation tabs data. " + ex.ToString(), ex);
            }
        }
    }
}
