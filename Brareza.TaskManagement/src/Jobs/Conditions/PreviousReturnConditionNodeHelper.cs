/*
 * Builds the localized sentence that describes a previous-return-value condition in a job.
 * GetDescription reads the condition entries from the job root, or from the stored condition task
 * when the root has none for it. It then describes only the first entry: it resolves the
 * referenced earlier node and its task, picks a display label for the output property, and turns
 * the operator and the compared value into text. The format string is chosen from the first
 * entry's And/Or link, and the two private helpers supply the value and operator wording.
 */
using System;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.NS.Serialization;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using System.Linq;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    /// <summary>
    /// Gather the description text for the previous return 
    /// condition.
    /// </summary>
    [Guid("a581432d-7999-432e-b271-44bc533c0c32")]
    public class PreviousReturnConditionNodeHelper : TaskConditionNodeHelper
    {
        /// <summary>
        /// Shared by all instances; every text this helper returns, including the format strings,
        /// comes from this type's resources.
        /// </summary>
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(PreviousReturnConditionNodeHelper));

        /// <summary>
        /// Get the description text for the previous return 
        /// condition.
        /// </summary>
        /// <param name="root">Root object that describes the job</param>
        /// <param name="conditionTaskGuid">The condition task version</param>
        /// <param name="nodeGuid">Node guid of the condition node</param>
        /// <param name="type">The type of description to get</param>
        /// <returns>The description text</returns>
        public override string GetDescription(JobConditionDescriptionType type, BaseJobRoot root, TaskVersionGuid conditionTaskGuid, JobNodeGuid nodeGuid)
        {
            BaseConditionEntryList conditionList;

            // The job root's own condition definition takes precedence over the stored task
            // version, the same order ServerTaskConditionNode uses to pick its helper.
            if ( root.Conditions.ContainsKey(conditionTaskGuid.Guid) )
            {
                conditionList = root.Conditions[conditionTaskGuid.Guid].ConditionEntryList;
            }
            else
            {
                IPreviousReturnValueTask task = (IPreviousReturnValueTask)VersionItem.GetVersion(conditionTaskGuid);
                conditionList = task.PrevReturnConfig.ConditionList;
            }

            // An empty list returns the empty-description resource without looking up any node.
            if (conditionList.Count <= 0)
                return _rm.GetString("descriptionTextEmpty");

            BaseConditionEntry tmp = conditionList[0];
            
            string previousOutput = tmp.Output;

            // Output holds "nodeGuid.propertyName": for "X.Result" the node part is "X" and the
            // property is "Result". An output without a dot throws when index 1 is read, and any
            // text after a second dot is ignored.
            string [] previousOutputParts = previousOutput.Split('.');
            JobNodeGuid previousNodeGuid = new JobNodeGuid(previousOutputParts[0]);
            string outputPropName = previousOutputParts[1];

            IBaseTaskJobNode previousNode = (IBaseTaskJobNode)root.FindNode(previousNodeGuid);
            if (null == previousNode)
                throw new Exception("The node '" + previousNodeGuid + "' is not part of this job");
            IBaseTask previousTask = (IBaseTask)VersionItem.GetVersion(previousNode.TaskVersionGuid);
            
            string previousName = ((IItem)previousTask).Name;

            TaskPropertyInfo prop = previousTask.OutputProperties[outputPropName];
            // If the output property carries a PresentationAttribute, its Name is shown; otherwise
            // the raw property name is used.
            PresentationAttribute presentationAttr = prop.FindAttribute(typeof(PresentationAttribute)) as PresentationAttribute;
            string presentationTagName = (null != presentationAttr) ? presentationAttr.Name : outputPropName;

            // The built-in "@Success" output, matched case-insensitively, has its boolean value
            // reworded as success or failure text. Values of other properties are shown as
            // entered.
            string desc2 = (0 == string.Compare(outputPropName, "@Success", CultureInfo.InvariantCulture,CompareOptions.OrdinalIgnoreCase)) ? 
                                GetPropertySuccessText(tmp.Value) : 
                                tmp.Value;

            string desc = GetConditionOperatorText(tmp.Operator);


            // A single entry always uses the plain format. With more entries, the first entry's
            // Condition picks the format: And and Or have their own texts, and any other value
            // falls back to the plain one. Example: two entries whose first is marked Or use
            // "descriptionTextOr".
            ConditionLineType cond = ((conditionList.Count <= 1) ? ConditionLineType.First : conditionList.First().Condition);
            string format;
            switch (cond)
            {
                case ConditionLineType.And:
                    format = _rm.GetString("descriptionTextAnd");
                    break;
                case ConditionLineType.Or:
                    format = _rm.GetString("descriptionTextOr");
                    break;
                default:
                    format = _rm.GetString("descriptionText");
                    break;
            }

            // The arguments are, in order: the earlier task's name, the property label, the
            // operator text and the compared value.
            return string.Format(format, previousName, presentationTagName, desc, desc2);
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case, so "True" becomes the "true"
        /// resource text, while a non-boolean value such as "5" is returned unchanged.
        /// </summary>
        private string GetPropertySuccessText(string value)
        {
            bool tmpValue = true;
            bool result;

            // Check that the value is a bool
            if (! bool.TryParse(value, out result))
                return value;

            // Value is a bool, convert it to success/failed
            if (result == tmpValue)
                return _rm.GetString("true");
            else
                return _rm.GetString("false");
        }

        /// <summary>
        /// Any operator not listed, including SmallerThan, falls through to the "lessthan" text.
        /// </summary>
        private string GetConditionOperatorText(ConditionOperator op)
        {
            switch (op)
            {
                case ConditionOperator.Equals:
                    {
                        return _rm.GetString("equals");
                    }
                case ConditionOperator.NotEqual:
                    {
                        return _rm.GetString("notequal");
                    }
                case ConditionOperator.Contains:
                    {
                        return _rm.GetString("contains");
                    }
                case ConditionOperator.NotContain:
                    {
                        return _rm.GetString("notcontain");
                    }
                case ConditionOperator.GreaterThan:
                    {
                        return _rm.GetString("greaterthan");
                    }
                default:
                    {
                        return _rm.GetString("lessthan");
                    }
            }
        }
    }
}
