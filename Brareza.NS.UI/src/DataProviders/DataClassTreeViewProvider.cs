/*
 * Builds a tree of nodes from the rows of a SQL query and serves it through ITreeViewProvider. The
 * tree is built once, in the constructor, by BuildNodesFromQuery, and every lookup returns that
 * stored root, so a later change to TreeSqlQuery has no effect unless GenerateTree runs again.
 * Each row supplies an ID GUID in column 0, display text in column 2, an image URL in column 3 and
 * a ParentFolderGuid column that links it to its parent.
 */
using System;
using System.Collections.Generic;
using Brareza.WebControls;
using System.Collections;
using Brareza.NS.ContextManagement;
using System.Data.SqlClient;
using System.Data;
using Brareza.NS.Logging;
using Brareza.NS;
using Brareza.NS.Presentation;

namespace Brareza.NS.UI.DataProviders
{
    public class DataClassTreeViewProvider : ITreeViewProvider
    {

        #region ITreeViewProvider Members

        public virtual string CanMoveTreeNode(string nodeId, string newName)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public virtual string CanRenameTreeNode(string nodeId, string targetId)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        /// <summary>
        /// Returns the whole tree from construction, whatever nodeId and depth are.
        /// </summary>
        public virtual ITreeViewNode GetTreeNode(string nodeId, int depth)
        {
            return this.Tree;
        }

        /// <summary>
        /// Returns a new list holding just the root; the full tree hangs below it.
        /// </summary>
        public virtual IList<ITreeViewNode> GetTreeNodes(int depth)
        {
            List<ITreeViewNode> nodes = new List<ITreeViewNode>();
            nodes.Add(this.Tree);

            return nodes;
        }// end GetTreeNodes()



        public virtual IList<ITreeViewNode> GetTreeNodes()
        {
            // Delegates with int.MaxValue; the result is the same one-element list.
            return GetTreeNodes(int.MaxValue);
        }
        public virtual void MoveTreeNode(string nodeId, string targetId)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public virtual void RenameTreeNode(string nodeId, string newName)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public virtual ITreeViewNode Tree
        {
            get { return m_Tree; }
        }
        #endregion
        /// <summary>
        /// Replaces the stored tree with one freshly read from the database; both constructors call
        /// it.
        /// </summary>
        protected virtual void GenerateTree()
        {
            m_Tree =BuildNodesFromQuery();
        }



        private ITreeViewNode m_Tree;

        public virtual string TreeSqlQuery
        {
            get { return m_treeSqlQuery; }
            set { m_treeSqlQuery = value; }

        }
        private string m_treeSqlQuery = string.Empty;

        public DataClassTreeViewProvider()
        {
            GenerateTree();
        }

        public DataClassTreeViewProvider(string strSql) 
        {
            m_treeSqlQuery = strSql;
            GenerateTree();
        }



        /// <summary>
        /// Throws InvalidOperationException when TreeSqlQuery is null or empty. The query is logged
        /// and run once, its first result table is kept after the context is disposed, and nodes
        /// are then built in memory with DataTable.Select. The root is the first row whose
        /// ParentFolderGuid is Guid.Empty; further such rows are left out, and with none the root
        /// stays an empty node.
        /// </summary>
        private TreeViewNodeClass BuildNodesFromQuery() 
        {
            if(string.IsNullOrEmpty(TreeSqlQuery))
            {
                throw new InvalidOperationException("Tree SQL query has not been defined.");
            }


            TreeViewNodeClass rootNode = new TreeViewNodeClass();

            CultureContext.GetEffectiveCulture();
            DataTable dataClassTable = null;
            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                EventLog.ReportInfo(TreeSqlQuery);
                SqlCommand dataClassCommand = (SqlCommand)dbContext.CreateCommand(TreeSqlQuery);
                IDbDataAdapter adap = dbContext.CreateDataAdapter(dataClassCommand);
                DataSet set = new DataSet();
                adap.Fill(set);

                dataClassTable = set.Tables[0];
            }
            if (dataClassTable != null)
            {

                // Example: rows A (parent Guid.Empty), B (parent A) and C (parent B) give root A
                // expanded, child B expanded and grandchild C not expanded, since Expanded is true
                // only for nodes with children.
                string format = "ParentFolderGuid = '{0}'";
                string filterExpression;
                filterExpression = string.Format(format, Guid.Empty.ToString());
                DataRow[] folderRows = dataClassTable.Select(filterExpression);
                if (folderRows.Length > 0)
                {
                    DataRow row = folderRows[0];
                    Guid itemToken = new Guid(row[0].ToString());
                    rootNode.Id = itemToken.ToString();
                    rootNode.Text = row[2].ToString();
                    rootNode.ImageUrl = row[3].ToString();
                    filterExpression = string.Format("ParentFolderGuid = '{0}'", itemToken);
                    folderRows = dataClassTable.Select(filterExpression);
                    rootNode.Expanded = folderRows.Length > 0;

                    for (int j = 0; j < folderRows.Length; j++)
                    {
                        row = folderRows[j];
                        AddNodeFromQuery(rootNode, row, dataClassTable);

                    }
                }
                EventLog.ReportVerbose("finish create tree for DataClasses.");

            }

            return rootNode;
        }




        /// <summary>
        /// Adds a node for row under node, then recurses into the rows whose ParentFolderGuid
        /// equals this row's GUID, so the tree is as deep as the data. The rows must form a tree,
        /// since a row leading back to an ancestor would recurse without end, and column 0 must
        /// parse as a GUID or the Guid constructor throws.
        /// </summary>
        private void AddNodeFromQuery(TreeViewNodeClass node, DataRow row, DataTable treeTable)
        {
            TreeViewNodeClass childNode = new TreeViewNodeClass();
            Guid TheToken = new Guid(row[0].ToString());
            childNode.Id = TheToken.ToString();
            childNode.Text = row[2].ToString();
            childNode.ImageUrl = row[3].ToString();
            string filterExpression = string.Format("ParentFolderGuid = '{0}'", TheToken);
            DataRow[] folderRows = treeTable.Select(filterExpression);
            childNode.Expanded = folderRows.Length > 0;

            node.ChildNodes.Add(childNode);
            for (int j = 0; j < folderRows.Length; j++)
            {
                row = folderRows[j];
                AddNodeFromQuery(childNode, row, treeTable);
            }

        }
       
    }
}
