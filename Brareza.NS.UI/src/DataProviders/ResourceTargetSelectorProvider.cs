using System;
using System.Collections.Generic;
using System.Data;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Delegates;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Scoping;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.WebControls;
using System.Xml;

namespace Brareza.NS.UI.DataProviders
{
  /// <summary>
  /// Selector provider for resource targets. Each property builds a new provider on every read,
  /// passing the item GUID given at construction to the grid and filter-builder providers so they
  /// can be scoped to it.
  /// </summary>
  public class ResourceTargetSelectorProvider : ScopeConsumerProviderBase, ISelectorProvider
  {
    #region Constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    public ResourceTargetSelectorProvider()
    {
    }

    /// <summary>
    /// Constructor for when there is an ItemGuid that can be viewed in scope
    /// </summary>
    public ResourceTargetSelectorProvider(Guid itemGuid)
      : base(itemGuid)
    {
    }

    #endregion

    #region ISelectorProvider Members

    public virtual IGridProvider GridDataProvider
    {
      // A new grid provider is created per access, so no grid state is shared between reads.
      get { return new ResourceTargetSelectorGridProvider(m_itemGuid); }
    }

    public virtual ITreeViewProvider TreeDataProvider
    {
      get { return new NSScopedTreeViewProvider(); }
    }

    public virtual IOpenSaveProvider OpenSaveDataProvider
    {
      get { return new SelectorOpenSaveProvide<ResourceTargetOpenSaveItem>(); }
    }

    public virtual IFilterBuilderProvider FilterBuilderProvider
    {
      get { return new ResourceGroupFilterBuilderProvider(m_itemGuid); }
    }

    #endregion

    #region ResourceTargetSelectorGridProvider class

    /// <summary>
    /// Class for providing data for the grid in the Resource Target Selector.  This is an inner class of <see cref="ResourceTargetSelectorProvider"/>
    /// </summary>
    public class ResourceTargetSelectorGridProvider : ScopeConsumerProviderBase, IGridProvider
    {
      #region Constructors

      /// <summary>
      /// Default constructor
      /// </summary>
      public ResourceTargetSelectorGridProvider()
      {
      }

      /// <summary>
      /// Constructor for when there is an ItemGuid that can be viewed in scope
      /// </summary>
      public ResourceTargetSelectorGridProvider(Guid itemGuid)
        : base(itemGuid)
      {
      }

      #endregion

      #region IGridProvider Members

      /// <summary>
      /// Return a dataset containing the data and columns to be shown in the grid.
      /// </summary>
      public virtual DataSet GetGridData()
      {
        // An empty id is passed because the id is not used when building the grid data.
        return GetGridData(string.Empty);
      }

      /// <summary>
      /// Return a dataset containing the data and columns to be shown in the grid.
      /// </summary>
      public virtual DataSet GetGridData(string id)
      {
        // Get all of the target that the user can see in scope, and return them sorted by name
        DataTable resourceTargetTable = new DataTable();
        // The columns are filled by position below, so ItemGuid must stay first and Name second.
        resourceTargetTable.Columns.Add("ItemGuid", typeof(Guid));
        resourceTargetTable.Columns.Add("Name", typeof(string));

        // The memberships are joined with commas, so a user with no memberships passes an empty
        // string to TargetHelper.GetTargets.
        List<string> memberships = new List<string>(SecurityTrusteeManager.GetCurrentUserMemberships());
        IResourceTargetList targets = TargetHelper.GetTargets(String.Join(",", memberships.ToArray()));
        // The targets are loaded as delay-load items so that only their GUIDs and names are needed
        // to sort and fill the table.
        IList<DelayLoadIItem<IResourceTarget>> resourceTargetList = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<IResourceTarget>(targets.Keys, true);
        // Sorting happens here, before the rows are added, because the table keeps rows in
        // insertion order and has no sort of its own.
        ListHelper.Sort(resourceTargetList, Comparisons.ConvertThenCompare(delegate(DelayLoadIItem<IResourceTarget> target)
                                                                          {
                                                                            return target.Name;
                                                                          }));

        // Build the table
        foreach(DelayLoadIItem<IResourceTarget> target in resourceTargetList)
        {
          DataRow row = resourceTargetTable.NewRow();
          row[0] = target.Guid;
          row[1] = target.Name;
          resourceTargetTable.Rows.Add(row);
        }
        // Make a dataset from the table and return it.  This is all of the data that the grid will be able to use.
        DataSet ds = new DataSet();
        ds.Tables.Add(resourceTargetTable);
        return ds;
      }

      /// <summary>
      /// The grid gets every visible target at once, so it never asks for more pages.
      /// </summary>
      public virtual bool IsGridDataComplete
      {
        get { return true; }
      }

      public virtual IMenuProvider ContextMenuDataProvider
      {
        get { return ReflectedProviders.CreateSimpleMenuProvider(); }
      }

      /// <summary>
      /// The grid has no selection of its own. The setter ignores the value and the getter always
      /// returns an empty string.
      /// </summary>
      public virtual string SelectedId
      {
        get { return String.Empty; }
        set { return; }
      }

      /// <summary>
      /// Filtering is not supported here. Reading or writing FilterXml always throws.
      /// </summary>
      public virtual XmlDocument FilterXml
      {
        get { throw new NotSupportedException();}
        set { throw new NotSupportedException();}
      }
      #endregion
    }

    #endregion
  }
}
