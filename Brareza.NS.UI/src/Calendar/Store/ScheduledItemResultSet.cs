/*
 * Groups scheduled calendar results into period items that carry their child events and
 * stand-alone events, and writes that grouping as XML. FromScheduleInfoResultArray fills a new set
 * in two passes over the same array. Periods are indexed first, so every event in the second pass
 * can be matched against them through the child-to-parent map from
 * ReverseParentChildRelationshipsDict. WriteXml then emits a serializer lookup, the periods and
 * the parentless events; reading XML back throws.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Xml.Serialization;
using Brareza.Database;
using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scheduling;

namespace Brareza.NS.UI.Calendar.Store
{
  public class ScheduledItemResultSet : IXmlSerializable
  {
    /// <summary>
    /// Holds the same period objects as _parentItems, keyed by SourceItemGuid so the event pass can
    /// find a parent by GUID; _parentItems keeps input order for ParentItems.
    /// </summary>
    private Dictionary<Guid, ScheduleInfoResult> _parentItemsByGuid;
    private List<ScheduleInfoResult> _parentItems;
    /// <summary>
    /// Events whose SourceItemGuid appears in no parent's child list; an event that names a parent
    /// missing from this set goes into neither list.
    /// </summary>
    private List<ScheduleInfoResult> _eventsWithNoParent;

    public IList<ScheduleInfoResult> ParentItems
    {
      get
      {
        return _parentItems;
      }
    }

    public IList<ScheduleInfoResult> EventsWithNoParent
    {
      get
      {
        return _eventsWithNoParent;
      }
    }

    public ScheduledItemResultSet()
    {
      _parentItemsByGuid = new Dictionary<Guid, ScheduleInfoResult>();
      _parentItems = new List<ScheduleInfoResult>();
      _eventsWithNoParent = new List<ScheduleInfoResult>();
    }

    /// <summary>
    /// Items of any type other than Period or Event are skipped, and a repeated period
    /// SourceItemGuid makes Dictionary.Add throw ArgumentException. Example: relationships {P: [C]}
    /// with results Period P, Event C and Event D leave P holding C as a child and D in
    /// EventsWithNoParent.
    /// </summary>
    internal static ScheduledItemResultSet FromScheduleInfoResultArray(ScheduleInfoResult[] resultArray, Dictionary<Guid,GuidCollection> parentChildRelationships)
    {
      ScheduledItemResultSet set = new ScheduledItemResultSet();

      // Process parent items
      // No need to check for parent-child relationships, because a parent item
      // can't be a child.
      foreach (ScheduleInfoResult result in resultArray)
      {
        if (result.ScheduledItemType == ScheduledItemType.Period)
        {
          set._parentItemsByGuid.Add(result.SourceItemGuid, result);
          set._parentItems.Add(result);
        }
      }

      // Process child events
      Dictionary<Guid, Guid> childParentRelationships = ReverseParentChildRelationshipsDict(parentChildRelationships);
      foreach (ScheduleInfoResult result in resultArray)
      {
        if (result.ScheduledItemType == ScheduledItemType.Event)
        {
          if (childParentRelationships.ContainsKey(result.SourceItemGuid))
          {
            Guid parentGuid = childParentRelationships[result.SourceItemGuid];
            ScheduleInfoResult parentSchedInfoResult = null;

            bool parentItemExistsInResultSet = set._parentItemsByGuid.TryGetValue(parentGuid, out parentSchedInfoResult);
            if (parentItemExistsInResultSet)
            {
              // Parent already exists. Just add this child to the parent's child list.
              set._parentItemsByGuid[parentGuid].AddChildItem(result);
            }
            else
            {
              // Logging/Error Handling
              OccurrenceGenerationSettings ogSettings = new OccurrenceGenerationSettings();

              List<ScheduleInfoResult> parentScheduleInfos;
              
              // This lookup only names the parent's serializer in the log message; the serializer
              // is resolved only when exactly one result comes back, otherwise the message says
              // unknown.
              parentScheduleInfos = CalendarStore.GetInstance().GetScheduledItemsBySourceItemGuid(
                new GuidCollection(parentGuid), 
                ogSettings.GetOccurrenceCreationStartTime(),
                ogSettings.GetOccurrenceCreationEndTime());

              ICalendarSerializer parentCalSerializer = null;
              if (parentScheduleInfos.Count == 1)
              {
                ScheduleInfoResult parentScheduleInfo = null;
                parentScheduleInfo = parentScheduleInfos[0];
                parentCalSerializer = CalendarSerializerFactory.Serializers[parentScheduleInfo.SerializerTypeGuid];
              }

              // The event is reported and then dropped, added neither to a parent nor to
              // EventsWithNoParent.
              EventLog.ReportError(String.Format(@"Encountered error when trying to find the parent item for a scheduled item: {0}. It's parent is being identified as: {1}, which is illegal because it is not stored a period item. All parent items must have a ScheduledItemType of ""Period"". This may be happening because the parent item's CalendarSerializer is saving its items to the store with the wrong ScheduledItemType, or because the parent item is getting picked up by the wrong CalendarSerializer ({2}).",
                result.SourceItemGuid, parentGuid, 
                (parentCalSerializer == null ? "unknown" : ((IItem)parentCalSerializer).Guid.ToString())));
            }
          }
          else
          {
            set._eventsWithNoParent.Add(result);
          }
        }
      }

      return set;
    }

    /// <summary>
    /// {P1: [C1, C2]} becomes {C1: P1, C2: P1}; a child listed under several parents keeps the last
    /// parent enumerated, because the indexer overwrites instead of throwing.
    /// </summary>
    private static Dictionary<Guid, Guid> ReverseParentChildRelationshipsDict(Dictionary<Guid, GuidCollection> parentChildRelationships)
    {
      Dictionary<Guid, Guid> reverseLookup = new Dictionary<Guid, Guid>();
      foreach (Guid parentGuid in parentChildRelationships.Keys)
      {
        foreach (Guid childGuid in parentChildRelationships[parentGuid])
        {
          reverseLookup[childGuid] = parentGuid;
        }
      }
      return reverseLookup;
    }

    #region IXmlSerializable Members

    public System.Xml.Schema.XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
      throw new NotImplementedException("This class does not support de-serialization.");
    }

    /// <summary>
    /// Parents are written from the dictionary, whose enumeration order is not guaranteed to match
    /// ParentItems.
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter writer)
    {
      // Serialize lookup 
      XmlSerializer calSerializerLookupSerializer = new XmlSerializer(typeof(CalendarSerializerLookup));
      calSerializerLookupSerializer.Serialize(writer, new CalendarSerializerLookup());

      XmlSerializer scheduleInfoResultSerializer = new XmlSerializer(typeof(ScheduleInfoResult));

      writer.WriteStartElement("PeriodBased");
      foreach (ScheduleInfoResult result in _parentItemsByGuid.Values)
      {
        scheduleInfoResultSerializer.Serialize(writer, result);
      }
      writer.WriteEndElement();

      writer.WriteStartElement("NonPeriodBased");
      foreach (ScheduleInfoResult result in _eventsWithNoParent)
      {
        scheduleInfoResultSerializer.Serialize(writer, result);
      }
      writer.WriteEndElement();
    }

    #endregion
  }
}
