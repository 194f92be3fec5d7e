/*
 * Builds, for one resource, a tree of the inventory classes that hold rows for it, plus the chain
 * of folders above them, all hung under a synthetic "Inventory" root. One SQL batch returns the
 * classes and then the child-to-parent folder links. GetInventoryTree indexes nodes by Guid and
 * tracks nodes with no known parent as heads. It links each pair through the Parent setter, which
 * keeps the parent's Children list in step.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;
namespace Brareza.Diagnostics.Support
{
    public sealed class InventorySupport
    {
        #region Pvt.
        private InventorySupport()
        {
        }

        private const string SelectSql = @"
set nocount on 

select Guid = InventoryClassGuid, i.Name, DataTableName into #t from ResourceUpdateSummary 
join vNonResourceItem i on InventoryClassGuid = i.Guid 
join DataClass d on d.Guid = i.Guid 
where ResourceGuid = @Guid
and [RowCount] > 0 

select ChildItemGuid ,ParentItemGuid, i.Name into #tt from ItemReference 
join vNonResourceItem i on i.Guid = ParentItemGuid 
where Hint = 'folderchilditem' 
and ChildItemGuid in (select Guid from #t)
and ParentItemGuid <> '00000000-0000-0000-0000-000000000000' 

while @@rowcount > 0 
begin 
	insert into #tt 
	select ChildItemGuid ,ParentItemGuid, i.Name from ItemReference 
	join vNonResourceItem i on i.Guid = ParentItemGuid 
	where Hint = 'folderchilditem' 
	and ChildItemGuid in (
		select t1.ParentItemGuid from #tt t1 
		left join #tt t2 on t2.ChildItemGuid = t1.ParentItemGuid 
		where t2.ChildItemGuid is null 
		)
	and ParentItemGuid <> '00000000-0000-0000-0000-000000000000'  
end
set nocount off 

select * From #t 
select * from #tt  

set nocount on 
drop table #t 
drop table #tt 
";
        #endregion Pvt.

        #region Public APIs
        public static InventoryTreeNode GetInventoryTree(Guid resourceGuid)
        {
            // Returns null when no connection is returned.
            using (SqlConnection conn = DBSupport.CreateConnection(true))
            {
                if (conn == null)
                {
                    return null;
                }
                // PART of the tree that relates to current resource selected
                // NOTE that some nodes will be head nodes with no parent
                // these can't be defined until we get all the parent nodes as well
                Hashtable allHeads = new Hashtable();
                Hashtable allNodes = new Hashtable();

                // create data commands
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = SelectSql;

                SqlParameter par = cmd.Parameters.Add("@Guid", System.Data.SqlDbType.UniqueIdentifier);
                par.Value = resourceGuid;

                SqlDataReader r = cmd.ExecuteReader();
                try
                {
                    while (r.Read())
                    {
                        Guid inventoryClassGuid = r.GetGuid(0);
                        // Every class starts as a head, and a later link row that names it as a
                        // child removes it.
                        InventoryTreeNode inventoryClass = new InventoryTreeNode(inventoryClassGuid, r.GetString(1), r.GetString(2));
                        allNodes[inventoryClassGuid] = inventoryClass;
                        // by default every inventory class IS a head.  This will change if we find parents above it
                        allHeads[inventoryClass] = inventoryClass;
                    }

                    // Each link row hangs a child under its parent; for example, rows (A, F) and
                    // (F, G) give A under F under G and leave only G as a head.
                    r.NextResult();
                    while (r.Read())
                    {
                        // this gives us the full tree, in reverse order from child -> parent
                        // we need to reverse this order to make it work for us
                        Guid parentGuid = r.GetGuid(1);
                        Guid childGuid = r.GetGuid(0);
                        string name = r.GetString(2);
                        InventoryTreeNode child = allNodes[childGuid] as InventoryTreeNode;
                        InventoryTreeNode parent = allNodes[parentGuid] as InventoryTreeNode;

                        // child (inventory class probably, which we already know)
                        if (child == null)
                        {
                            // A child not seen yet gets a placeholder name, which is filled in
                            // when a later row names the same Guid as a parent.
                            child = new InventoryTreeNode(childGuid, "<unknown>", null);
                            allNodes[child.Guid] = child;
                        }
                        // parent
                        if (parent == null)
                        {
                            // An unseen parent starts as a head until a row places it under its
                            // own parent.
                            parent = new InventoryTreeNode(parentGuid, "<unknown>", null);
                            allNodes[parent.Guid] = parent;
                            allHeads[parent] = parent;
                        }
                        parent.Name = name;
                        // Setting Parent detaches the child from any earlier parent, so a node
                        // linked to several parents ends up under the last one read.
                        child.Parent = parent;
                        allHeads.Remove(child);
                    }


                    // final step, wrap the head nodes in another parent
                    InventoryTreeNode topnode = new InventoryTreeNode(Guid.Empty, "Inventory", String.Empty);
                    // Hashtable order is unspecified, so the order of the root's children is not
                    // fixed.
                    foreach (InventoryTreeNode head in allHeads.Values)
                    {
                        head.Parent = topnode;
                    }
                    return topnode;
                }
                finally
                {
                    if (r != null)
                        r.Dispose();
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// Holds a Guid, a display name and a data table name for one tree node. Nodes built from link
    /// rows have a null TableName.
    /// </summary>
    public class InventoryTreeNode
    {
        private Guid guid;
        private string name;
        private string tableName;
        private InventoryTreeNode parent;
        /// <summary>
        /// Changes only through the child's Parent setter. Adding directly to the list returned by
        /// Children does not set the child's Parent.
        /// </summary>
        private IList children = new ArrayList();

        public InventoryTreeNode(Guid guid, string name, string tableName)
        {
            this.guid = guid;
            this.name = name;
            this.tableName = tableName;
        }

        public Guid Guid
        {
            get { return guid; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string TableName
        {
            get { return tableName; }
        }

        public InventoryTreeNode Parent
        {
            get { return parent; }
            // Keeps both sides consistent: the node leaves its old parent's children and joins the
            // new parent's list, and null simply detaches it. Assigning the same parent again
            // moves the node to the end of that list.
            set
            {
                // remove from existing parent if each
                if (parent != null)
                {
                    parent.children.Remove(this);
                }

                // change parent
                parent = value;

                // set to new parent if not null
                if (parent != null)
                {
                    // add the new parent
                    parent.children.Add(this);
                }
            }
        }

        public IList Children
        {
            get { return children; }
        }

        /// <summary>
        /// Follows Parent links upward to the first node with no parent; after GetInventoryTree,
        /// that node is the "Inventory" root.
        /// </summary>
        public InventoryTreeNode RootNode
        {
            get
            {
                if (parent == null) return this;
                else return parent.RootNode;
            }
        }
    }
}
