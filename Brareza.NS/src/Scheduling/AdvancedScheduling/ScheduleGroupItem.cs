using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.Common.Collections.Generic;
using Brareza.Diagnostics.Logging;
using Brareza.Diagnostics.Utility;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Scheduling.AdvancedScheduling
{
    /// <summary>
    /// Foundation class for any IScheduleGroup implementation.
    /// </summary>
    [Guid("BA04E5AF-ACDB-4949-AC37-8261FDAB8464")]
    public class ScheduleGroupItem : Item, IScheduleGroup
    {
        /// <summary>
        /// Class guid of items this provider can handle.
        /// </summary>
        public Guid GroupClass
        {
            get;
            set;
        }

        /// <summary>
        /// If this provider is to work with just a relationship of item,
        /// specify the mapping type guid.
        /// </summary>
        public Guid MappingType
        {
            get;
            set;
        }

        /// <summary>
        /// Ordering of the schedule groups.
        /// </summary>
        public int GroupOrder
        {
            get;
            set;
        }

        /// <summary>
        /// Handler used by OnSchedule.
        /// </summary>
        public HandlerMethod GroupHandler
        {
            get;
            protected set;
        }

        /// <summary>
        /// Reads the schedule group settings from the item xml.
        /// </summary>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            // A missing element gives Guid.Empty. The group is still loaded, and only a warning is
            // logged.
            this.GroupClass = XmlHelper.GetChildGuid(itemNode, "groupClass");
            if (this.GroupClass == Guid.Empty)
            {
                EventLog.ReportWarning("Item class not defined: " + this, "ScheduleGroupItem");
            }

            this.MappingType = XmlHelper.GetChildGuid(itemNode, "mappingType");
            // Order defaults to 0 when it is absent.
            this.GroupOrder = XmlHelper.GetChildInt(itemNode, "groupOrder", 0);

            // A handler that is not defined is logged, but loading still goes on. OnSchedule will
            // invoke it unless it is null.
            this.GroupHandler = HandlerMethod.Load(itemNode, "handler");
            if (this.GroupHandler.IsEmpty)
            {
                EventLog.ReportWarning("Handler not defined for: " + this, "ScheduleGroupItem");
            }
        }

        /// <summary>
        /// Writes the schedule group settings to the item xml.
        /// </summary>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            // Empty guids and an order of 0 are left out of the xml. On load they read back as the
            // same defaults, so a round trip keeps the values.
            if (this.GroupClass != Guid.Empty)
            {
                xmlBuilder.WriteElementString("groupClass", this.GroupClass.ToString());
            }

            if (this.MappingType != Guid.Empty)
            {
                xmlBuilder.WriteElementString("mappingType", this.MappingType.ToString());
            }

            if (this.GroupOrder != 0)
            {
                xmlBuilder.WriteElementString("groupOrder", this.GroupOrder.ToString(CultureInfo.InvariantCulture));
            }

            if (this.GroupHandler != null)
            {
                this.GroupHandler.OnToXml(xmlBuilder, "handler");
            }
        }

        /// <summary>
        /// Item save
        /// </summary>
        /// <param name="bExistingItem">True if the item already existed before this save.</param>
        protected override void OnSave(bool bExistingItem)
        {
            // The base item is saved first, and only then is the group row written.
            base.OnSave(bExistingItem);

            // Writes the database row that the group lookup in ScheduleGroupHelper.OnSchedule
            // reads, so changes to class, mapping or order take effect only after a save.
            ScheduleGroupHelper.EnsureGroup(this.Guid, this.GroupClass, this.MappingType, this.GroupOrder);
        }

        /// <summary>
        /// Item deletion
        /// </summary>
        protected override void OnDelete()
        {
            // Removing the row means the group no longer takes part in scheduling.
            base.OnDelete();

            ScheduleGroupHelper.DeleteGroup(this.Guid);
        }

        /// <summary>
        /// Override this method in order to provide your own implementation of the IScheduleGroup.
        /// </summary>
        /// <param name="identifier">Unique identifier of the calling sequence.</param>
        /// <param name="items">List of items being scheduled by the caller.</param>
        /// <returns>New list of items. Same instance can be returned, big memory consumers should be always worked with.</returns>
        public virtual ICollection<Guid> OnSchedule(string identifier, ICollection<Guid> items)
        {
            // Null or empty input is passed through without calling the handler.
            if (this.GroupHandler != null && items != null && items.Count > 0)
            {
                // The handler's return value becomes the group's new membership. A null or empty
                // return removes all of the group's items from scheduling.
                return this.GroupHandler.Invoke<ICollection<Guid>>(identifier, items);
            }

            return items;
        }
    }
}
