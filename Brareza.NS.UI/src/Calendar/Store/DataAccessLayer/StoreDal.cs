/*
 * Declares the calendar store's database operations as abstract methods, each named after a stored
 * procedure, on a class that passes itself as the type argument of DataAccessLayer<T>. Every
 * insert, delete and clear method returns an int, and so does the existence check. Every other
 * query returns a TypedRecordset of one of the row classes in this namespace, whose ColumnNumber
 * attributes fix the column order of each row. Items are keyed throughout by SourceItemGuid.
 * Resources, resource targets, occurrences and parent/child relations each have their own insert,
 * delete or select methods, all taking that key or a parent or child Guid.
 */
using System;

using Brareza.Database;
using Brareza.Database.DataAccessLayer;

using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.UI.Calendar.Store.DataAccessLayer
{
    public abstract class StoreDal : DataAccessLayer<StoreDal>
    {
        public abstract TypedRecordset<OccurrenceDataExtentsDataSetRow> spCalendarGetOccurrenceTimeExtents();

        /// <summary>
        /// The eight parameters follow the fields of ScheduledItemDataSetRow in the same order, so
        /// a row read back can be passed here field by field.
        /// </summary>
        public abstract int spCalendarInsertUpdateScheduledItem
        (
            Guid SourceItemGuid,
            string SourceItemName,
            string ScheduleXml,
            Guid SourceItemTypeGuid,
            Guid ImporterTypeGuid,
            bool IsPeriodItem,
            int ScheduleTimeContext,
            Guid SharedScheduleGuid
        );

        public abstract int spCalendarDeleteScheduledItemAndReferences
        (
            Guid SourceItemGuid
        );

        public abstract int spCalendarDeleteScheduledItemsForImporter
        (
            Guid ImporterTypeGuid
        );

        public abstract int spCalendarInsertScheduledItemResourceTargetReference
        (
            Guid SourceItemGuid,
            Guid ResourceTargetGuid
        );

        public abstract int spCalendarInsertScheduledItemResourceReference
        (
            Guid SourceItemGuid,
            Guid ResourceGuid
        );

        public abstract int spCalendarDeleteResourceAndResourceTargetReferences
        (
            Guid SourceItemGuid
        );

        public abstract TypedRecordset<GuidDataSetRow> spCalendarSelectScheduledItemResourceTargets
        (
            Guid SourceItemGuid
        );

        public abstract TypedRecordset<GuidDataSetRow> spCalendarSelectScheduledItemResources
        (
            Guid SourceItemGuid
        );

        /// <summary>
        /// Several GUIDs travel in one string parameter. Their separator and format are whatever
        /// the stored procedure expects, since this declaration does not fix them.
        /// </summary>
        public abstract TypedRecordset<ScheduledItemDataSetRow> spCalendarSelectScheduledItemsBySourceItemGuid
        (
            string SourceItemGuids
        );

        public abstract int spCalendarClearEntireStore();

        public abstract int spCalendarDeleteScheduledItemOccurrences
        (
            Guid SourceItemGuid
        );

        public abstract int spCalendarInsertScheduledItemRelation
        (
            Guid ParentItemGuid,
            Guid ChildItemGuid
        );

        public abstract int spCalendarDeleteChildRelationsForParentScheduledItem
        (
            Guid ParentItemGuid
        );

        public abstract int spCalendarDeleteParentRelationsForChildScheduledItem
        (
            Guid ChildItemGuid
        );

        /// <summary>
        /// Returns a recordset of BooleanDataSetRow, not a bare bool, so a caller must read the
        /// Value field of a row.
        /// </summary>
        public abstract TypedRecordset<BooleanDataSetRow> spCalendarIsScheduledItemAPeriodItem
        (
            Guid SourceItemGuid
        );

        /// <summary>
        /// Existence comes back as an int rather than as a recordset, just like the write methods.
        /// </summary>
        public abstract int spCalendarScheduledItemExists
        (
            Guid SourceItemGuid
        );

        public abstract TypedRecordset<ScheduledItemDataSetRow> spCalendarSelectScheduledItemsByOccurrenceDateRange
        (
            DateTime StartDate,
            DateTime EndDate,
            Guid ParentItemGuid
        );

        /// <summary>
        /// Both time bounds are Nullable, so a caller may pass null for either end of the range.
        /// </summary>
        public abstract TypedRecordset<ScheduledItemOccurrenceDataSetRow> spCalendarSelectOccurrencesForScheduledItem
        (
            Guid SourceItemGuid,
            Nullable<DateTime> QueryStartTime,
            Nullable<DateTime> QueryEndTime
        );

        public abstract TypedRecordset<GuidDataSetRow> spCalendarScheduledItemSearch
        (
            string SearchString
        );

        /// <summary>
        /// Like the select by SourceItemGuid, this takes many GUIDs packed into one string. It
        /// returns parent/child pairs as ParentChildGuidDataSetRow.
        /// </summary>
        public abstract TypedRecordset<ParentChildGuidDataSetRow> spCalendarSelectPeriodEventRelationships
        (
            string ParentGuids
        );

        public abstract TypedRecordset<GuidDateTimeDataSetRow> spCalendarSelectScheduledItemsByLastUpdateTime
        (
            DateTime StartTime,
            DateTime EndTime
        );
    }
}
