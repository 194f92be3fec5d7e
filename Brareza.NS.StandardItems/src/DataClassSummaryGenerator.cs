using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.ContextManagement;
using Brareza.NS.Configuration;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.Resource.StandardResources;
using Brareza.Resource;

namespace Brareza.NS.StandardItems
{
	[Guid("38594257-051E-4162-8513-65F269AE9918")]
	[Serializable()]
	public class DataClassSummaryGenerator : Item, Brareza.NS.ItemManagement.IItemScheduling
	{
		//  Protected Member Variables
		protected string m_storedProcedureName = string.Empty;
		protected string m_dataClassName = string.Empty;
		protected Guid m_dataClassGuid = Guid.Empty;
		protected bool m_purgeExistingRecordsOnUpdate = false;


		/// <summary>
		/// Basic constructor
		/// </summary>
		public DataClassSummaryGenerator()
		{
		}


		#region Public Properties

		//  Property used to tell this item what the name of the 
		//  stored procedure is
		public string StoredProcedureName
		{
			get { return m_storedProcedureName; }
			set { m_storedProcedureName = value; }
		}


		//  Property used to tell this item what the name of the 
		//  data class is that we will be updating
		public string DataClassName
		{
			get { return m_dataClassName; }
			set { m_dataClassName = value; }
		}


		//  Property used to tell this item what the GUID of the
		//  data class is that we will be updating
		public Guid DataClassGuid
		{
			get { return m_dataClassGuid; }
			set { m_dataClassGuid = value; }
		}


		//  Property used to dictate if we should purge all existing records
		//  prior to inserting the new ones
		public bool PurgeExistingRecordsOnUpdate
		{
			get { return m_purgeExistingRecordsOnUpdate; }
			set { m_purgeExistingRecordsOnUpdate = value; }
		}

		#endregion


		//  This method is called when this item is imported from XML
		//  from a file or DB
		protected override void OnFromXml(System.Xml.XmlNode itemNode)
		{
			//
			// Call the base class method first
			//
			base.OnFromXml(itemNode);

			//
			// Handle specific nodes of the object details section of the XML
			//
			XmlNode node = itemNode.SelectSingleNode("storedProcedure/name");
			if (node != null)
				m_storedProcedureName = node.InnerText;

			node = itemNode.SelectSingleNode("dataClass/name");
			if (node != null)
				m_dataClassName = node.InnerText;

			node = itemNode.SelectSingleNode("dataClass/guid");
			if (node != null)
				m_dataClassGuid = new Guid(node.InnerText);

			node = itemNode.SelectSingleNode("purgeExistingRecordsOnUpdate");
			// Lowercasing lets bool.Parse accept the "True"/"False" written by OnToXml. Any other
			// text throws here.
			if (node != null)
				m_purgeExistingRecordsOnUpdate = bool.Parse(node.InnerText.ToLowerInvariant());
		}


		//  This method is called when this item is exported to XML
		//  to a file or DB
		protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			//
			// Call the base class version first
			//
			base.OnToXml(xmlBuilder);

			//
			// Write out the specific elements for this item
			//
			xmlBuilder.WriteStartElement("storedProcedure");
			xmlBuilder.WriteElementString("name", m_storedProcedureName);
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("dataClass");
			xmlBuilder.WriteElementString("name", m_dataClassName);
			// "B" format writes the guid in braces. OnFromXml reads it back with new Guid, which
			// accepts this form.
			xmlBuilder.WriteElementString("guid", m_dataClassGuid.ToString("B"));
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteElementString("purgeExistingRecordsOnUpdate", m_purgeExistingRecordsOnUpdate.ToString());
		}


		/// <summary>
		/// Synchronized locks on this instance, so overlapping schedule runs of one item do not
		/// fill the same table at once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void OnSchedule(string identifier)
		{
			GenerateSummary();
		}

		
		public virtual void GenerateSummary()
		{
			try
			{
				//
				// Report the start of this method
				//
				EventLog.ReportInfo(string.Format("Generating the data class summary information (Name: {0}, Guid: {1}).", m_dataClassName, m_dataClassGuid.ToString("B")), MethodBase.GetCurrentMethod().ReflectedType.Name);


				//
				// We need to get a database connection
				//
				using (DatabaseContext dc = DatabaseContext.GetContext())
				{
					//
					// Get the NS computer resource
					//
					ComputerResource nsComputerResource = Item.GetItem<ComputerResource>(Configuration.Core.NSResourceGuid, ItemLoadFlags.PreserveChanges);
					if (nsComputerResource != null)
					{
						//
						// Step 1: Clear the existing data?
						//
						ResourceDataTable updateTable = nsComputerResource.Data.Tables[m_dataClassName];
						// A null table means the data class is not part of the computer resource.
						// In that case the stored procedure is not run at all.
						if (updateTable != null)
						{
							SqlCommand cmd = (SqlCommand) dc.CreateCommand(m_storedProcedureName);
							cmd.CommandType = CommandType.StoredProcedure;
							IDataAdapter ds = dc.CreateDataAdapter(cmd);
							DataSet results = new DataSet();
							// Only the first result table of the stored procedure is used; any
							// others are ignored.
							ds.Fill(results);

							//
							// Let's make sure this is not null
							//
							bool isDirty = false;
							// Existing rows are cleared only when the procedure returned a result
							// table. An empty result table still clears the rows when purging is
							// on.
							if (results.Tables.Count > 0)
							{
								if (m_purgeExistingRecordsOnUpdate)
								{
									if (updateTable.Rows.Count > 0)
									{
										// Without purging, new rows are appended to the existing
										// ones on every run, so repeated runs add the same data
										// again.
										updateTable.Rows.Clear();
										isDirty = true;
									}
								}

								//
								// Step 2: Copy all of the records in the stored procedure data into
								// the resource table
								//
								for (int i = 0; i < results.Tables[0].Rows.Count; i++)
								{
									//
									// Create the new row
									//
									DataRow rResource = updateTable.NewRow();

									//
									// Loop through all of the columns and add the data
									//
									foreach (DataColumn dc1 in results.Tables[0].Columns)
									{
										//
										// Get the column name
										//
										string dataColumnName = dc1.ColumnName;

										//
										// Map the data into the table one by one
										//
										rResource[dataColumnName] = results.Tables[0].Rows[i][dataColumnName];
									}

									//
									// Add the resource
									//
									updateTable.Rows.Add(rResource);

									//
									// Set the column to dirty
									//
									isDirty = true;
								}


								//
								// Step 3: Save the resource so this information is persisted
								//
								if (isDirty)
									updateTable.Save();
							}
							else
								EventLog.ReportProfile(string.Format("Unable to generate the data class summary information because the specified data class has no data (Name: {0}, Guid: {1}).", m_dataClassName, m_dataClassGuid.ToString("B")));
						}
						else
							EventLog.ReportWarning(string.Format("Unable to generate the data class summary information because the specified data class is not associated with the computer resource type (Name: {0}, Guid: {1}).", m_dataClassName, m_dataClassGuid.ToString("B")), MethodBase.GetCurrentMethod().ReflectedType.Name);
					}
					else
						EventLog.ReportWarning(string.Format("Unable to generate the data class summary information because the NS computer resource has not been populated yet (Name: {0}, Guid: {1}).", m_dataClassName, m_dataClassGuid.ToString("B")), MethodBase.GetCurrentMethod().ReflectedType.Name);
				}
			}
			catch (Exception ex)
			{
				// All failures end here and are logged, so a scheduled run never throws to its
				// caller.
				EventLog.ReportError(string.Format("Unable to generate the data class summary information (Name: {0}, Guid: {1}, Exception: {2}).", m_dataClassName, m_dataClassGuid.ToString("B"), ex.ToString()), MethodBase.GetCurrentMethod().ReflectedType.Name);
			}
		}
	}
}
