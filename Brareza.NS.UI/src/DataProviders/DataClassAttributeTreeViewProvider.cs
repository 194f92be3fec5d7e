/*
 * Builds a fixed, read-only tree of the attributes of one resource type. The constructor that
 * takes a type Guid runs spDataClassAttributeTreeBuilder once, passing that Guid, the parent
 * culture name and the current user's trustee memberships. It then builds a root folder holding a
 * "Resource Item" folder and two branches, each rooted at a row found in the result by a fixed
 * folder Guid. The query methods return this prebuilt tree whatever id or depth they are given,
 * and the move and rename operations throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brareza.WebControls;
using System.Data;
using Brareza.NS.Utilities;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.NS.ContextManagement;
using System.Globalization;

namespace Brareza.NS.UI.DataProviders
{
[System.Runtime.InteropServices.Guid("D5BDBF09-2C55-47a4-86B2-33A2B1823223")]
public class DataClassAttributeTreeViewProvider: ITreeViewProvider
{
    private ITreeViewNode _tree;

    #region ITreeViewProvider Members

	public virtual ITreeViewNode Tree
	{
		get { return _tree; }
	}

    #endregion

    private Guid _resourceTypeGuid = Guid.Empty;
    private BrarezaResourceManager rm = BrarezaResourceManager.GetResourceManager();

    /// <summary>
    /// With this constructor no query runs and Tree stays null.
    /// </summary>
    public DataClassAttributeTreeViewProvider()
	{ }

    public DataClassAttributeTreeViewProvider(Guid resourceTypeGuid)
    {
        _resourceTypeGuid = resourceTypeGuid;
        // The whole tree is built here, once, so later calls never touch the database.
        _tree = this.BuildResourceAttributeTree();
    }

    #region ITreeViewProvider Members


    public string CanMoveTreeNode(string nodeId, string targetId)
    {
        throw new NotSupportedException("The method or operation is not implemented.");
    }

    public string CanRenameTreeNode(string nodeId, string newName)
    {
        throw new NotSupportedException("The method or operation is not implemented.");
    }

    /// <summary>
    /// nodeId and depth are ignored; the caller always gets the root folder.
    /// </summary>
    public ITreeViewNode GetTreeNode(string nodeId, int depth)
    {
        return this.Tree;
    }

    /// <summary>
    /// Returns a one-element list holding the root, whatever depth is asked for.
    /// </summary>
    public IList<ITreeViewNode> GetTreeNodes(int depth)
    {
        List<ITreeViewNode> nodes = new List<ITreeViewNode>();
        nodes.Add(this.Tree);
        return nodes;
    }

    public IList<ITreeViewNode> GetTreeNodes()
    {
        return GetTreeNodes(System.Int32.MaxValue);
    }

    public void MoveTreeNode(string nodeId, string targetId)
    {
        throw new NotSupportedException("The method or operation is not implemented.");
    }

    public void RenameTreeNode(string nodeId, string newName)
    {
        throw new NotSupportedException("The method or operation is not implemented.");
    }

    #endregion


    private TreeViewNodeClass BuildResourceAttributeTree()
    {
        // Child order under the root is fixed: Resource Item first, then the data classes branch,
        // then the associations branch.
        TreeViewNodeClass resourceAttributes = new TreeViewNodeClass();
        resourceAttributes.Id = "Folder:Resource Attributes";
        resourceAttributes.Text = rm.GetString("ResourceAttributes");
        resourceAttributes.ImageUrl = "/Brareza/images/icn20Folder.gif";
        resourceAttributes.Expanded = true;

        TreeViewNodeClass resourceItem = new TreeViewNodeClass();
        resourceItem.Id = "Folder:Resource Item";
        resourceItem.Text = rm.GetString("ResourceItem");
        resourceItem.ImageUrl = "/Brareza/images/icn20Folder.gif";
        resourceItem.Expanded = true;

        // A single result table feeds both branches, so the stored procedure must return the rows
        // of both folders together.
        DataTable resourceAttributesTreeTable = GetResourceAttributesTreeTable();


        resourceAttributes.ChildNodes.Add(resourceItem);
        // If the folder row is not in the result, that branch is left out.
        TreeViewNodeClass dataClassesBranch = BuildDataClassesBranch(resourceAttributesTreeTable);
        if (dataClassesBranch != null)
            resourceAttributes.ChildNodes.Add(dataClassesBranch);
        TreeViewNodeClass associationsBranch = BuildResourceAssociationsBranch(resourceAttributesTreeTable);
        if (associationsBranch != null)
            resourceAttributes.ChildNodes.Add(associationsBranch);

        return resourceAttributes;

    }

    private DataTable GetResourceAttributesTreeTable()
    {
        DataTable table = null;

        CultureContext.GetEffectiveCulture();
        using (DatabaseContext dc = DatabaseContext.GetContext())
        {
            string trustees = GetTrusteeListStringForSqlQuery();
            IDbCommand cmd = dc.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "spDataClassAttributeTreeBuilder";
            dc.AddParameter(cmd, "@ResourceTypeGuid", DbType.Guid).Value = this._resourceTypeGuid;
            // The parent culture is sent, so "en-US" is sent as "en".
            dc.AddParameter(cmd, "@Culture", DbType.String).Value = System.Globalization.CultureInfo.CurrentCulture.Parent.Name;
            dc.AddParameter(cmd, "@Trustees", DbType.String).Value = trustees;
            // The call and its parameter values are logged at info level before the query runs.
            EventLog.ReportInfo("Calling spDataClassAttributeTreeBuilder... " + 
                "@ResourceTypeGuid='" + this._resourceTypeGuid + "', " +
                "@Culture='" + System.Globalization.CultureInfo.CurrentCulture.Parent.Name + "', " +
                "@Trustees='" + trustees + "'");
            IDbDataAdapter da = dc.CreateDataAdapter(cmd);
            DataSet dataSet = new DataSet();
            da.Fill(dataSet);
            // Only the first result set is used.
            table = dataSet.Tables[0];
        }

        if (table == null)
        {
            throw new BrireRenException("Tree query failed.");
        }

        return table;
    }

    /// <summary>
    /// Returns DataClass branch Tree Node based on treeTable.
    /// </summary>
    private TreeViewNodeClass BuildDataClassesBranch(DataTable treeTable)
    {
        if (treeTable == null)
        {
            throw new ArgumentNullException("treeTable");
        }

        EventLog.ReportVerbose("Creating DataClass tree.");
        // Fixed Guid of the folder row that roots this branch; when the result has no row with it,
        // the branch is null and the root omits it.
        Guid dataClassesFolderGuid = new System.Guid("fdbbeaae-56ed-4c15-8325-79f1fe1a27f3");
        TreeViewNodeClass dataClasses = this.BuildBranchFromResultSet(null, treeTable, null, dataClassesFolderGuid);
        EventLog.ReportVerbose("Finished creating DataClass tree.");

        return dataClasses;
    }

    /// <summary>
    /// Works in two modes: with a null parentNode it finds the single row whose Guid matches
    /// parentNodeGuid, builds the node from it and selects that row's children by ParentFolderGuid;
    /// otherwise it attaches the given child rows to the given node. No matching row returns null,
    /// and more than one throws.
    /// </summary>
    private TreeViewNodeClass BuildBranchFromResultSet(TreeViewNodeClass parentNode, DataTable treeQueryTable, DataRow[] childrenResultRows, Guid parentNodeGuid)
    {
        if (parentNode == null)
        {
            //------------------------------------------
            // Initialize parent node
            //------------------------------------------
            DataRow[] parentNodeRows = treeQueryTable.Select(String.Format("Guid = '{0}'", parentNodeGuid));
            if (parentNodeRows.Length == 0)
            {
                return null;
            }
            if (parentNodeRows.Length > 1)
            {
                throw new Exception("More than one parent rows found.");
            }
            DataRow row = parentNodeRows[0];

            parentNode = new TreeViewNodeClass();
            parentNode.Id = ((Guid)row["Guid"]).ToString();
            parentNode.Text = (string)row["Name"];
            parentNode.ImageUrl = (string)row["ImageUrl"];
            parentNode.Expanded = true;

            childrenResultRows = treeQueryTable.Select(String.Format("ParentFolderGuid = '{0}'", parentNodeGuid));
        }

        //------------------------------------------
        // Build children tree nodes
        //------------------------------------------
        foreach (DataRow row in childrenResultRows)
        {
            TreeViewNodeClass childNode = new TreeViewNodeClass();
            childNode.Id = ((Guid)row["Guid"]).ToString();
            childNode.Text = (string)row["Name"];
            childNode.ImageUrl = (string)row["ImageUrl"];

            // The child's Id holds its Guid in hyphenated form, which is also the text its own
            // children have in ParentFolderGuid.
            DataRow[] childrensChildrenRows = treeQueryTable.Select(String.Format("ParentFolderGuid = '{0}'", childNode.Id));
            // The fifth column, read by position, must be a boolean; when true, the row is kept
            // only if it has children of its own, and the method recurses into it.
            bool isSystemAttribute = (bool)row[4];
            if (isSystemAttribute)
            {
                // Example: a folder whose children are A (flagged, two children), B (flagged,
                // none) and C (not flagged) ends up holding A, with its two children processed the
                // same way, and C; B is dropped.
                if (childrensChildrenRows.Length > 0)
                {
                    parentNode.ChildNodes.Add(childNode);
                    BuildBranchFromResultSet(childNode, treeQueryTable, childrensChildrenRows, new Guid(childNode.Id));
                }

            }
            else
            {
                // Unflagged rows are added as leaves, and their own children are never looked up.
                parentNode.ChildNodes.Add(childNode);
            }
        }
        return parentNode;
    }


    /// <summary>
    /// Returns Resource Associations branch Tree Node based on treeTable.
    /// </summary>
    private TreeViewNodeClass BuildResourceAssociationsBranch(DataTable treeTable)
    {
        if (treeTable == null)
        {
            throw new ArgumentNullException("treeTable");
        }

        EventLog.ReportVerbose("Creating Resource Associations tree.");
        // Fixed Guid of the folder row that roots the associations branch; a missing row makes
        // this branch null.
        Guid resourcesAssociationsFolderGuid = new System.Guid("e8025b56-904a-470a-b498-fc627c700b1e");
        TreeViewNodeClass resourcesAssociations = this.BuildBranchFromResultSet(null, treeTable, null, resourcesAssociationsFolderGuid);
        EventLog.ReportVerbose("Finished creating Resource Associations tree.");

        return resourcesAssociations;
    }


    /// <summary>
    /// Joins the current user's memberships with commas and wraps the result in single quotes, so
    /// ["a","b"] becomes "'a,b'"; the value is passed to the query as one string parameter.
    /// </summary>
    private static string GetTrusteeListStringForSqlQuery()
    {
        string trustees = "";
        string[] trusteeMemberships = SecurityTrusteeManager.GetCurrentUserMemberships();
        foreach (string trusteeMembership in trusteeMemberships)
        {
            trustees = trustees + trusteeMembership + ",";
        }
        // Trims the comma left after the last membership.
        trustees = trustees.TrimEnd(',');
        trustees = "'" + trustees + "'";
        return trustees;
    }
}
}
