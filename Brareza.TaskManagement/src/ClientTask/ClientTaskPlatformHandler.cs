/*
 * Persists one mapping from a task type item to a platform and the handler name sent to that
 * platform. The three fields travel through XML in OnFromXml and OnToXml, which use the same
 * element names so that a written item reads back unchanged. They reach the database through
 * stored procedures in OnSave and OnDelete. Each override calls its base first, so the shared item
 * state is handled before these fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;
using System.Xml;

namespace Brareza.TaskManagement.ClientTask
{
	/// <summary>
	/// Summary description for ClientTaskPlatformHandler. This class is used to store the information on what
	/// handler can be sent to what platform for what NSTaskType
	/// e.g. Win32->AlertTaskHandler for AlertUserTaskType or any other Remote client tasktype
	/// </summary>
	[Guid("7ac12ee7-3cdd-4eed-8c6b-c32b5562f0cb")]
	public class ClientTaskPlatformHandler : ManagementItem
	{
		#region Class Fields
		/// <summary>
		/// These defaults stay in place when the XML lacks an element, so the GUID stays empty and
		/// the strings never start as null.
		/// </summary>
		private Guid m_taskTypeItemGuid = Guid.Empty;
		private string m_platform = string.Empty;
		private string m_handlerName = string.Empty;
		#endregion

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			
			XmlNode xmlNode = itemNode.SelectSingleNode("taskTypeItemGuid");
			// A missing element leaves the field as it was, but text that is present and is not a
			// GUID makes the Guid constructor throw a FormatException.
			if (xmlNode != null) m_taskTypeItemGuid = new Guid(xmlNode.InnerText);

			xmlNode = itemNode.SelectSingleNode("platform");
			if (xmlNode != null) m_platform = xmlNode.InnerText;

			xmlNode = itemNode.SelectSingleNode("handlerName");
			if (xmlNode != null) m_handlerName = xmlNode.InnerText;
			
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);
			
			xmlBuilder.WriteElementString("taskTypeItemGuid", m_taskTypeItemGuid.ToString());
			xmlBuilder.WriteElementString("platform", m_platform);
			xmlBuilder.WriteElementString("handlerName", m_handlerName);
		}

		protected override void OnSave(bool bExistingItem)
		{
			// The same insert procedure runs whether or not the item already exists; bExistingItem
			// is only passed on to the base.
			base.OnSave (bExistingItem);

			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				using(SqlCommand cmd = (SqlCommand) dbContext.CreateCommand())
				{
									
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "CtsInsertClientTaskPlatformHandler";
								
					cmd.Parameters.Add ("@TaskTypeItemGuid", SqlDbType.UniqueIdentifier).Value = m_taskTypeItemGuid;
					cmd.Parameters.Add ("@Platform", SqlDbType.NVarChar).Value = m_platform;
					cmd.Parameters.Add ("@HandlerName", SqlDbType.NVarChar).Value = m_handlerName;

					// Execute the command
					cmd.ExecuteNonQuery();

				}
			}
		}

		protected override void OnDelete()
		{
			base.OnDelete ();
			
			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				using(SqlCommand cmd = (SqlCommand) dbContext.CreateCommand())
				{
									
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "CtsDeleteClientTaskPlatformHandler";
								
					// Only the task type and platform are passed, so the handler name has no part
					// in choosing what this call deletes.
					cmd.Parameters.Add ("@TaskTypeItemGuid", SqlDbType.UniqueIdentifier).Value = m_taskTypeItemGuid;
					cmd.Parameters.Add ("@Platform", SqlDbType.NVarChar).Value = m_platform;

					// Execute the command
					cmd.ExecuteNonQuery();

				}
			}
		}
	}
}
