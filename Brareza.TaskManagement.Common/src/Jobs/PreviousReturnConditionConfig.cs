using System;
using System.Collections.Generic;
using Brareza.DotNetLib.Xml;
using System.Xml;
using Brareza.DotNetLib.Collections;

namespace Brareza.TaskManagement.Common.Jobs
{
    /// <summary>
    /// Holder for the condition list used in the sequence container
    /// </summary>
    public class PreviousReturnConditionConfig
    {
        /// <summary>
        /// List of the conditions
        /// </summary>
        protected BaseConditionEntryList    m_conditionList = new BaseConditionEntryList();

        /// <summary>
        /// Accessor for the condition list
        /// </summary>
        public BaseConditionEntryList ConditionList
        {
            get
            {
                return m_conditionList;
            }
            set
            {
                m_conditionList = value;
            }
        }

        /// <summary>
        /// Writes the object to xml
        /// </summary>
        /// <param name="wr"></param>
        /// <param name="nodeName"></param>
        public void ToXml(XmlTextWriter wr, String nodeName)
        {
            m_conditionList.ToXml(wr, nodeName);
        }

        /// <summary>
        /// Converts an XML structure into an object
        /// </summary>
        /// <param name="itemNode"></param>
        /// <param name="nodeName"></param>
        public void FromXml(XmlNode itemNode, string nodeName)
        {
            // SelectSingleNode treats nodeName as an XPath relative to itemNode, so it finds a
            // direct child with that name.
            XmlNode cond = itemNode.SelectSingleNode(nodeName);
            if (cond == null)
            {
                throw new Exception(String.Format("Unable to find condition node named \"{0}\"", nodeName));
            }

            XmlNodeReader r = new XmlNodeReader(cond);
            m_conditionList = BaseConditionEntryList.FromXml(r, nodeName);
        }

        /// <summary>
        /// Reads the list of conditions from an XML reader
        /// </summary>
        /// <param name="r"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        static public PreviousReturnConditionConfig FromXml(XmlReader r, String nodeName)
        {
            PreviousReturnConditionConfig item = new PreviousReturnConditionConfig();
            item.ConditionList = BaseConditionEntryList.FromXml(r, nodeName);
            return item;
        }

        /// <summary>
        /// Evaluates the conditions, entries are "and"ed together and an "or" entry starts a new group,
        /// returns true if any group is met
        /// </summary>
        /// <returns></returns>
        public bool EvaluateCondition(ParameterValueCollection inputParameterValues)
        {
            // An empty list evaluates to true.
            bool result = true;

            for (int i = 0; i < m_conditionList.Count; i++)
            {
                if (result)
                {
                    // For example with entries A, B, Or C, D, the result is (A and B) or (C and
                    // D), and evaluation stops at the first group that holds.
                    BaseConditionEntry conditionEntry = m_conditionList[i];

                    // the group so far is met, an "or" starts the next group so we are done
                    if (ConditionLineType.Or == conditionEntry.Condition)
                    {
                        // A group has held when its "or" is reached, so the remaining groups are
                        // skipped.
                        break;
                    }

                    // assume first condition is always an "And"
                    result = conditionEntry.Evaluate(inputParameterValues);
                }
                else
                {
                    // the group failed, skip ahead to the next "or" which
                    // starts a new group of &&'s
                    BaseConditionEntry conditionEntry = m_conditionList[i];
                    // The "or" entry's own test starts the new group, and the entries after it are
                    // anded onto that result.
                    if (ConditionLineType.Or == conditionEntry.Condition)
                    {
                        result = conditionEntry.Evaluate(inputParameterValues);
                    }
                }
            }

            return result;
        }
    }
}
