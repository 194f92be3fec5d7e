using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.DataProviders
{
    using Brareza.Common.Collections.Generic;
    /// <summary>
    /// Provider for Filtered Target Explorer Control, supplies grid data.
    ///
    /// State string parsing:
    /// Client Tasks: Supplies GUIDs that should appear in the grid, derived from the
    /// computers capable of running the client task.
    /// 
    /// Server Tasks: Supplies GUIDs that should appear in the grid, derived from the
    /// task's associated filter collection.
    /// </summary>
    [Guid( "29d087f2-d440-46b6-a267-784a01e4c6e5" )]
    public class FilteredTaskDeviceSelectorProvider : ISelectorProvider
    {
        #region Grid Provider
        /// <summary>
        /// Provides grid data from a known set of filtered grid results
        /// </summary>
        public class FilteredTaskDeviceSelectorGridProvider : IGridProvider
        {
            public FilteredTaskDeviceSelectorGridProvider( FilteredTaskDeviceSelectorProvider parent )
            {
                m_parent = parent;
            } 
            #region IDataProvider Members

            protected string m_selectedId;
            protected FilteredTaskDeviceSelectorProvider m_parent;

            /// <summary>
            /// Returns the parent's context menu provider.
            /// </summary>
            public IMenuProvider ContextMenuDataProvider
            {
                get
                {
                    return m_parent.ContextMenuDataProvider;
                }
            }
            
            /// <summary>
            /// Property not supported.
            /// </summary>
            public System.Xml.XmlDocument FilterXml
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Retrieves Grid Data, based on the expected filtering method.
            /// </summary>
            /// <param name="id">GUID of the node represent</param>
            /// <returns></returns>
            public DataSet GetGridData( string id )
            {
                ISet<Guid> groupItems = null;

                //Check for group selection, delay load group members
                try
                {
                    if ( !string.IsNullOrEmpty( id ) )
                    {
                        Guid incomingGuid = new Guid( id );
                        if ( ItemHelper.ItemGuidImplementsInterfaceGuid( incomingGuid, typeof( IScopeCollection ).GUID ) )
                        {
                            IScopeCollection scopecollection = ( IScopeCollection ) Item.GetItem( incomingGuid );
                            groupItems = new Set<Guid>();
                            groupItems.AddRange( scopecollection.Members.Keys );
                        }
                        else if ( ItemHelper.ItemGuidImplementsInterfaceGuid( incomingGuid, typeof( IScopeSet ).GUID ) )
                        {
                            ScopeSet scopeset = ( ScopeSet ) Item.GetItem( incomingGuid );
                            groupItems = new Set<Guid>();
                            groupItems.AddRange( scopeset.Members.Keys );
                        }
                    }
                }
                catch { /*ignore bad requests*/ }

                DataSet retVal = new DataSet();

                DataTable computerTable = new DataTable( "computerTable" );
                computerTable.Columns.Add( "ItemGuid" );
                computerTable.Columns.Add( "Name" );
                computerTable.Columns.Add( "Domain" );
                computerTable.Columns.Add( "IPAddress" );
                computerTable.Columns.Add( "MAC" );

                IDictionary<Guid, TaskTargetDeviceEntry> devices = TaskTargetDeviceCache.GetTargetDevices();

                try
                {
                    computerTable.BeginLoadData();
                    foreach ( TaskTargetDeviceEntry entry in devices.Values )
                    {
                        // Not a grouping, or this object is a member of the group...add it
                        if ( groupItems == null || groupItems.Contains( entry.Guid.Guid ) )
                        {
                            // Expected allowed computers is null, or the entry is in the
                            // permitted list
                            if ( m_parent.AllowedDevices == null ||
                                m_parent.AllowedDevices.Contains( entry.Guid.Guid ) )
                            {

                                computerTable.Rows.Add( new object[]{ entry.Guid.Guid, entry.Name, entry.Domain, entry.IPAddress, entry.MACAddress });
                            }
                        }
                    }
                }
                finally
                {
                    computerTable.EndLoadData( );
                }
                
                retVal.Tables.Add( computerTable );
                return retVal;
            }

            #region not implemented
            /// <summary>
            /// Retrieves grid data for the selected id.
            /// </summary>
            public DataSet GetGridData()
            {
                return GetGridData( m_selectedId );
            }

            /// <summary>
            /// Property not supported.
            /// </summary>
            public bool IsGridDataComplete
            {
                get
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// The id of the selected node.
            /// </summary>
            public string SelectedId
            {
                get
                {
                    return m_selectedId;
                }
                set
                {
                    m_selectedId = value;
                }
            }
            #endregion not implemented

            #endregion
        }
        #endregion
        
        protected ISet<Guid> m_allowedDevices = null;

        /// <summary>
        /// A list of target device GUIDs. The target devices must appear in the list if they
        /// are to show up in the drill down grid. If this is null, then all target devices
        /// are returned.
        /// </summary>
        public virtual ISet<Guid> AllowedDevices
        {
            set
            {
                m_allowedDevices = value;
            }
            get
            {
                return m_allowedDevices;
            }
        }

        #region ISelectorProvider Members

        /// <summary>
        /// Returns a SimpleMenuProvider for this target drilldown. By default, the
        /// right click, "Drilldown" is hidden for this control.
        /// </summary>
        public virtual IMenuProvider ContextMenuDataProvider
        {
            get
            {
                return new Brareza.WebControls.DataProviders.SimpleMenuProvider();
            }
        }

        /// <summary>
        /// Provides a provider for the Filter Building Control. Not implemented for this provider.
        /// </summary>
        public IFilterBuilderProvider FilterBuilderProvider
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Provides a GridProvider for this target drilldown.
        /// </summary>
        public IGridProvider GridDataProvider
        {
            get { return new FilteredTaskDeviceSelectorGridProvider(this); }
        }

        /// <summary>
        /// Provides an Open/Save provider for the Save control. This is used when attempting
        /// to call "Save As" on an Empty list. Ideally, the user should be prompted for a save
        /// filename before the control is populated.
        /// </summary>
        public IOpenSaveProvider OpenSaveDataProvider
        {
            get
            {
                // Avoid the funkiness of Resource Select default save as behavior of committing the empty list when saving.
                return new Brareza.NS.UI.DataProviders.ResourceSelectorProviderBase.OpenSaveProvider();
            }
        }

        /// <summary>
        /// Provides a scoped tree view provider.
        /// </summary>
        public ITreeViewProvider TreeDataProvider
        {
            get { return new Brareza.NS.UI.DataProviders.NSScopedTreeViewProvider(); }
        }

        /// <summary>
        /// Parses a serialized task guid from a state string. If the task is a client task,
        /// it supplies the GUIDs of the computers capable of running it. If the task is a server
        /// task, it loads its filter collections and supplies those GUIDs.
        /// </summary>
        /// <param name="stateString"></param>
        public void InitializeWithState( string stateString )
        {
            // Get the incoming Task GUID
            TaskVersionGuid taskGuid;
            try
            {
                Guid incomingGuid = (Guid)Brareza.NS.ActivationHelper.DeserializeStateDataFromBase64String( stateString );
                taskGuid = new TaskVersionGuid(incomingGuid );
            }
            catch (InvalidCastException e)
            {
                throw new Brareza.NS.Exceptions.BrireRenException( "Could not cast state data to set of guids.", e );
            }

            // If it's not empty
            if ( !taskGuid.IsEmpty())
            {
                var tempTask = (IBaseTask)VersionItem.GetVersion( taskGuid );
                IClientTask clientTask = tempTask as IClientTask;

                // Is it a client task
                if ( clientTask != null )
                {
                    var computerGuids = clientTask.GetComputersCapableOfRunningThisTask();

                    // If null, allow everything. Otherwise, set the permitted GUID set.
                    if ( computerGuids != null )
                    {
                        this.AllowedDevices = new Set<Guid>( computerGuids );
                    }
                }
                else
                {
                    // The task is server task. Check the filter collections.
                    var actualTask = tempTask;

                    if ( actualTask.FilterCollectionGuids != null && actualTask.FilterCollectionGuids.Count > 0 )
                    {
                        Guid [] filterGuids = new Guid[actualTask.FilterCollectionGuids.Count];
                        int i = 0;
                        foreach ( Guid g in actualTask.FilterCollectionGuids)
                        {
                            filterGuids[i++] = g;
                        }

                        AllowedDevices = new Set<Guid>( Brareza.NS.ItemManagement.CollectionMembershipCache.GetMembers( filterGuids ) );
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the incoming task GUID into a state string.
        /// </summary>
        /// <param name="taskVersionGuid"></param>
        /// <returns></returns>
        public static string GetStateString( Guid taskVersionGuid )
        {
            return Brareza.NS.ActivationHelper.SerializeStateDataToBase64String( taskVersionGuid );
        }

        #endregion

        // The open/save provider the picker's open/save page creates by type name.
        public class OpenSaveProvider : Brareza.NS.UI.DataProviders.ResourceSelectorProviderBase.OpenSaveProvider
        {
        }
    }
}
