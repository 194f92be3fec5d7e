/*
 * Defines an inventory rule whose detection is delegated to a client task named in the rule XML.
 * The task's guid is kept as a single child reference under TaskHint, and the return codes and
 * termination value come from attributes of the taskBasedDetection element. Loading, when
 * LoadTaskBasedDefinition is true, and saving both re-read the XML stored in the InventoryRuleXml
 * column. They throw if it is missing, lacks that element, or names a task that cannot be found,
 * so saving stops before base.OnSave when the task cannot be resolved.
 */
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Diagnostics.Utility;
using Brareza.InventoryRuleManagement.Resources;
using Brareza.NS.ItemManagement;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.Utilities;
using Brareza.TaskManagement.ClientTask;

namespace Brareza.SoftwareManagement.Resources {
    [Guid("38501B61-61A6-4DDD-B034-BDDFDE0AE619")]
    public class TaskBasedInventoryRule : InventoryRuleResource {
        /// <summary>
        /// Hint under which the task reference is both stored and looked up.
        /// </summary>
        public static string TaskHint = "rule uses task";
        private const int DefaultTrueCode = 1;
        private const int DefaultFalseCode = 0;
        private const int DefaultTerminateAfter = 2;

        public TaskBasedInventoryRule() {
            ResourceTypeGuid = ResourceTypes.TaskBasedInventoryRule;
        }

        public int TrueDetectionReturnCode { get; private set; } = DefaultTrueCode;

        /// <summary>
        /// Reads the singleton reference under TaskHint and returns Guid.Empty when none exists.
        /// </summary>
        public System.Guid TaskGuid {
            get {
                ItemReference taskReference = References.GetSingleton(TaskHint);

                if (taskReference != null)
                    return taskReference.ChildItemGuid;
                else
                    return System.Guid.Empty;
            }
            // Clears every reference under TaskHint, then adds the single task guid as a singleton
            // child.
            private set {
                References[TaskHint].Clear();
                References[TaskHint].Add(value, TaskHint, ItemReferenceType.SingletonChild);
            }
        }

        public int FalseDetectionReturnCode { get; private set; } = DefaultFalseCode;

        public int TerminatedAfter { get; private set; } = DefaultTerminateAfter;

        /// <summary>
        /// Should the rule be initialized from rule xml when it is loaded from the database.
        /// </summary>
        public bool LoadTaskBasedDefinition { get; set; } = true;

        /// <summary>
        /// FromRuleXml runs before base.OnSave, so an invalid definition throws first and the task
        /// reference is refreshed from the stored XML on every save.
        /// </summary>
        protected override void OnSave(bool bExistingItem) {
            // This insanity is here in order to enforce the rule xml 
            // actually has at least one good task reference.
            FromRuleXml();

            base.OnSave(bExistingItem);
        }

        /// <summary>
        /// Throws when the InventoryRuleXml column is null or empty; otherwise parses it with the
        /// overload below.
        /// </summary>
        private void FromRuleXml() {
            string ruleXml = DataclassHelper.GetStringColumn(this, "Inv_Inventory_Rule", "InventoryRuleXml");
            if (string.IsNullOrEmpty(ruleXml))
                throw new NS.Exceptions.BrireRenException("TaskBasedInventoryRule - rule definition is corrupted or missing");

            FromRuleXml(ruleXml);
        }

        /// <summary>
        /// Uses the first taskBasedDetection element anywhere in the document, reading trueCode,
        /// falseCode and terminateAfter with defaults 1, 0 and 2. TaskGuid is assigned before the
        /// task is checked, so the references are already replaced when the empty-guid or
        /// missing-task exception is thrown.
        /// </summary>
        public void FromRuleXml(string ruleXml) {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ruleXml);
            XmlNode ruleXmlNode = doc.SelectSingleNode("//taskBasedDetection");

            if (null == ruleXmlNode)
                throw new NS.Exceptions.BrireRenException("TaskBasedInventoryRule - rule definition is corrupted or missing");

            TaskGuid = XmlHelper.GetAttrGuid(ruleXmlNode, "taskGuid");
            TrueDetectionReturnCode = XmlHelper.GetAttrInt(ruleXmlNode, "trueCode", DefaultTrueCode);
            FalseDetectionReturnCode = XmlHelper.GetAttrInt(ruleXmlNode, "falseCode", DefaultFalseCode);
            TerminatedAfter = XmlHelper.GetAttrInt(ruleXmlNode, "terminateAfter", DefaultTerminateAfter);

            BaseClientTask task;
            if (TaskGuid == System.Guid.Empty || !Item.TryGetItem(TaskGuid, out task))
                throw new NS.Exceptions.BrireRenException("TaskBasedInventoryRule - non-existent task specified: " + TaskGuid.ToString());
        }

        protected override void OnLoad() {
            base.OnLoad();

            // Callers can set LoadTaskBasedDefinition to false before loading to skip parsing and
            // validating the rule XML.
            if (this.LoadTaskBasedDefinition)
                FromRuleXml();
        }
    }
}
