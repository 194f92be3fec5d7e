/*
 * Holds a condition's identifying Guids and its list of condition entries, and copies itself
 * deeply by sending that list through XML. Clone writes the list to a string with
 * BaseConditionEntryList.ToXml and reads it back with FromXml under the same node name. The copy
 * therefore shares no entry objects with the source, while the Guids are value types and copy
 * directly.
 */
using System;
using System.IO;
using System.Xml;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Threading;

namespace Brareza.TaskManagement.Common.Jobs
{
	/// <summary>
	/// This class represents a Condition object used inside a JobTree object.
	/// </summary>
	public class JobCondition
	{
        /// <summary>
        /// Writing and reading must use this same element name, because FromXml first moves to the
        /// node it is given.
        /// </summary>
        const string ConditionListNode = "conditionList";

        public JobCondition(Guid taskVersionGuid, Guid conditionTaskClassGuid, Guid nodeGuid, BaseConditionEntryList conditionEntryList)
        {
            TaskVersionGuid = taskVersionGuid;
            ConditionTaskClassGuid = conditionTaskClassGuid;
            NodeGuid = nodeGuid;
            ConditionEntryList = conditionEntryList;
        }

        /// <summary>
        /// Only the condition class Guid is known here. The other Guids start as Guid.Empty, and
        /// the list starts empty rather than null.
        /// </summary>
        public JobCondition(Guid conditionTaskClassGuid)
        {
            ConditionTaskClassGuid = conditionTaskClassGuid;
            TaskVersionGuid = Guid.Empty;
            NodeGuid = Guid.Empty;
            ConditionEntryList = new BaseConditionEntryList();
        }

        public Guid TaskVersionGuid { get; private set; }
        public Guid ConditionTaskClassGuid { get; private set; }
        public Guid NodeGuid { get; private set; }
        public BaseConditionEntryList ConditionEntryList { get; private set; }

        public JobCondition Clone()
        {
            // Clone the list because we don't want references to the same obj
            var xmlCondList = StringBuilderCache.ToXml(xwr => ConditionEntryList.ToXml(xwr, ConditionListNode));

            using (var stringReader = new StringReader(xmlCondList))
            using (var xmlTextReader = new XmlTextReader(stringReader))
            {
                var newCondition = new JobCondition(TaskVersionGuid, ConditionTaskClassGuid, NodeGuid, BaseConditionEntryList.FromXml(xmlTextReader, ConditionListNode));
                return newCondition;
            }
        }
	}
}
