/*
 * Feeds the replication security selector a fixed two-node tree, one node for privileges and one
 * for roles, and fills the grid for whichever node is selected. The tree node IDs are the same
 * GUIDs that GetGridData receives as currentGroup, so the grid loads either all privileges or all
 * roles from the security data layer. Everyone and authenticated-users entries are left out, and
 * each name is passed through StringManager keyed by its GUID.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Security.DataAccessLayer;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.WebControls.DataProviders;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// the data source for the Replication Site Selector web control
	/// </summary>
	[Guid("c2579bef-f66f-3ff5-aa51-6d84229db261")]
	public class ReplicationSecuritySelectorDataProvider : ItemSelectorProvider
	{
		#region Fields
		/// <summary>
		/// These two GUIDs are used both as tree node IDs and as the values GetGridData compares
		/// currentGroup against, so the tree and the grid stay in step only while both use these
		/// fields.
		/// </summary>
		readonly Guid m_roleType = new Guid("75cff7c5-d04d-43b9-8a46-5a6440959c4f");
		readonly Guid m_PrivilegeType = new Guid("424b7edc-9b64-456d-9f07-e21152f77e01");
		BrarezaResourceManager rm = BrarezaResourceManager.GetResourceManager();
		#endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplicationSecuritySelectorDataProvider"/> class.
        /// </summary>
        public ReplicationSecuritySelectorDataProvider()
        {
			
        }


		/// <summary>
		/// Provides the data needed for the tree control
		/// </summary>
		/// <remarks>ISelectorProvider Implementation</remarks>
		public override ITreeViewProvider TreeDataProvider
		{
			get //should return a treeview provider
			{
                // Privileges is listed first, then Roles; each node's text comes from the resource
                // manager's Privileges or Roles string.
                string xmlData = String.Format(
                       @"
                        <Nodes>
                            <TreeViewNode ID=""{0}"" Text=""{1}"" ImageUrl=""/Brareza/images/icn20Folder.gif"" />
							<TreeViewNode ID=""{2}"" Text=""{3}"" ImageUrl=""/Brareza/images/icn20Folder.gif"" />
                        </Nodes>
                        ", m_PrivilegeType, rm.GetString("Privileges"), m_roleType, rm.GetString("Roles"));

                XmlDocument doc = new XmlDocument();
                doc.LoadXml( xmlData );

                XmlTreeViewProvider treeDataProvider = new XmlTreeViewProvider( doc );
                return treeDataProvider;
			}
		}

		/// <summary>
		/// Get the grid data
		/// </summary>
		/// <param name="currentGroup"></param>
		/// <returns></returns>
		public override DataTable GetGridData( Guid currentGroup )
		{
			// Same ItemGuid and Name columns as the base class grid table, so the grid reads
			// either provider's table the same way.
			DataTable replicationTable2 = new DataTable();
			replicationTable2.Columns.Add("ItemGuid");
			replicationTable2.Columns.Add("Name");

			// Stays null for any group other than the two node IDs, which returns an empty table.
			DataTable allSecurity = null;

			if (currentGroup == m_PrivilegeType)
			{
				allSecurity = DataAccessLayer<SecurityDataAccessLayer>.Instance.spGetSecurityPrivileges();
			}
			else if (currentGroup == m_roleType)
			{
				allSecurity = DataAccessLayer<SecurityDataAccessLayer>.Instance.spGetSecurityRoles();
			}
			
			if (null != allSecurity)
			{
				foreach (DataRow row in allSecurity.Rows)
				{
					// The Guid column is read through its string form; a value that is not a GUID
					// throws here.
					Guid guid = new Guid(row["Guid"].ToString());
					if ((guid != SecurityRoleConstant.EveryoneGuid) && (guid != SecurityRoleConstant.NtAuthorityAuthenticatedUsersGuid))
					{
						DataRow newRow = replicationTable2.NewRow();

						newRow["ItemGuid"] = guid;
						string localName = StringManager.GetString(guid, row["Name"].ToString());
						newRow["Name"] = localName;
						replicationTable2.Rows.Add(newRow);
					}
				}
			}
			
			// Unlike the base GetGridData, no sort is applied, so rows keep the order the stored
			// procedure returned.
			replicationTable2.TableName = "replicationTable";
			return replicationTable2;
		}

	}
}
