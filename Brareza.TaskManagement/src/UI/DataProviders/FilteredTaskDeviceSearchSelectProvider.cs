using System;
using System.Collections.Generic;
using Brareza.Common.Collections.Generic;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.UI.DataProviders
{
    /// <summary>
    /// This class is the provider for the DeviceSearchFilterSet. 
    ///
    /// The purpose of this class is providing task device grid data.
    /// </summary>
    [Obsolete("Use FilteredTaskDeviceSearchSelectProviderEx instead.")]
    public class FilteredTaskDeviceSearchSelectProvider : BaseFilteredTaskDeviceSearchSelectProvider
    {
        /// <summary>
        /// Task target device entries. These are loaded the first time they are required.
        /// </summary>
        protected IList<TaskTargetDeviceEntry> m_items;

        /// <summary>
        /// Construct an instance.
        /// /// </summary>
        public FilteredTaskDeviceSearchSelectProvider()
            : base()
        {
        }

        /// <summary>
        /// Construct an instance with a valid filter collection, whose results act to filter the resource select grid.
        /// /// </summary>
        /// <param name="filterCollectionGuids">Pre-filter filter collection guid.</param>
        public FilteredTaskDeviceSearchSelectProvider( IEnumerable<Guid> filterCollectionGuids )
            : base( filterCollectionGuids )
        {
        }

        /// <summary>
        /// Ensures that the grid data is loaded.
        /// </summary>
        protected virtual void EnsureTaskDevicesLoaded()
        {
            // The list is loaded once and kept for the life of this instance, so later changes to
            // task devices are not seen. A null result from LoadTaskDevices is loaded again on the
            // next call.
            if( m_items == null )
            {
                m_items = LoadTaskDevices();
            }
        }

        /// <summary>
        /// Every call returns the same cached list instance, so a change made to it by one caller
        /// is seen by all later callers.
        /// </summary>
        protected override IList<TaskTargetDeviceEntry> GetTaskDevices()
        {
            EnsureTaskDevicesLoaded();
            return m_items;
        }

    }

    /// <summary>
    /// This class is the provider for the DeviceSearchFilterSet. 
    ///
    /// The purpose of this class is providing task device grid data.
    /// </summary>
    public class FilteredTaskDeviceSearchSelectProviderEx : BaseFilteredTaskDeviceSearchSelectProvider
    {
        /// <summary>
        /// Construct an instance.
        /// /// </summary>
        public FilteredTaskDeviceSearchSelectProviderEx()
            : base()
        {
        }

        /// <summary>
        /// Construct an instance with a valid filter collection, whose results act to filter the resource select grid.
        /// /// </summary>
        /// <param name="filterCollectionGuids">Pre-filter filter collection guid.</param>
        public FilteredTaskDeviceSearchSelectProviderEx( IEnumerable<Guid> filterCollectionGuids )
            : base( filterCollectionGuids )
        {
        }

        /// <summary>
        /// Unlike the obsolete provider, nothing is cached. Each call loads afresh, so it sees
        /// current data but pays the load cost every time.
        /// </summary>
        protected override IList<TaskTargetDeviceEntry> GetTaskDevices()
        {
            return LoadTaskDevices();
        }

    }
}
