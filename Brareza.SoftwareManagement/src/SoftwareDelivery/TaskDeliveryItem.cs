using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.NS;
using Brareza.SoftwareManagement.Tasks;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;

namespace Brareza.SoftwareManagement.SoftwareDelivery
{
    /// <summary>
    /// Delivery item that runs a task; it can carry a prerequisite rule that is checked by a
    /// separate InventoryRuleCheck task.
    /// </summary>
    [Guid("2C340C61-8BA0-4a06-9CA2-48389C3B746F")]
    public class TaskDeliveryItem : DeliveryItem
    {
        private Guid _prerequisiteTriggerGuid;

        public TaskDeliveryItem()
        {
        }

        public TaskDeliveryItem(Guid taskGuid)
            : base()
        {
            // The task guid is kept as the delivery item guid.
            this.m_DeliveryItemGuid = taskGuid;
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            xmlBuilder.WriteElementString("executionTrigger", ExecutionTriggerGuid.ToString());
            // Without a prerequisite only the execution trigger is written; OnFromXml then reads
            // no prerequisite either.
            if (Prerequisite == null)
                return;//nothing to write!
            xmlBuilder.WriteStartElement("PrerequisiteRule");
            xmlBuilder.WriteAttributeString("ruleGuid", Prerequisite.RuleGuid.ToString());
            xmlBuilder.WriteAttributeString("value", Prerequisite.EvaluatedValue.ToString());
            xmlBuilder.WriteEndElement();            
            // Reading these getters creates and keeps a new guid if none is set, so the first save
            // fixes the task and trigger guids that later loads read back.
            xmlBuilder.WriteElementString("PrerequisiteTaskGuid", PrerequisiteTaskGuid.ToString());
            xmlBuilder.WriteElementString("PrerequisiteTriggerGuid", PrerequisiteTriggerGuid.ToString());
        }
        
        protected override void OnFromXml(XmlNode node)
        {
            base.OnFromXml(node);
            XmlElement childNode = (XmlElement)node;
            if (childNode != null)
            {
                Guid execGuid = new Guid(XmlUtils.GetXmlNodeText(node, "executionTrigger", Guid.Empty.ToString()));
                // An empty or missing trigger keeps the guid made in the constructor.
                if (execGuid != Guid.Empty)
                    this.m_executionTriggerGuid = execGuid;

                XmlElement elem;
                elem = node.SelectSingleNode("PrerequisiteRule") as XmlElement;
                if (elem == null)
                    return;//nothing to read                    
                Prerequisite = new PrerequisiteRule()
                                   {
                                       RuleGuid = new Guid(elem.GetAttribute("ruleGuid")),
                                       EvaluatedValue = Boolean.Parse(elem.GetAttribute("value"))
                                   };
                PrerequisiteTaskGuid = XmlUtils.GetXmlNodeGuid(node, "PrerequisiteTaskGuid", Guid.Empty);
                PrerequisiteTriggerGuid = XmlUtils.GetXmlNodeGuid(node, "PrerequisiteTriggerGuid", Guid.Empty);
            }
        }

        /// <summary>
        /// Never returns Guid.Empty: the first read with no value set makes and stores a new guid.
        /// </summary>
        public Guid PrerequisiteTriggerGuid
        {
            get
            {
                if (_prerequisiteTriggerGuid == Guid.Empty)
                    _prerequisiteTriggerGuid = Guid.NewGuid();
                return _prerequisiteTriggerGuid;
            }
            set { _prerequisiteTriggerGuid = value; }
        }

        /// <summary>
        /// An accessor to PrerequisiteEvaluateValue; UI will use this property to determine if the
        /// item is specified or not.
        /// </summary>
        public PrerequisiteRule Prerequisite { get; set; }

        /// <summary>
        /// An accessor to PrerequisiteTaskGuid backing store; UI will use this to determine what's the
        /// task to get when the user will click on Prerequisite ChangeItem button. Note that the main reason
        /// to keep it internal is to avoid guid populated in case the user never interacted with UI, otherwise
        /// we would create a prerequisite task on each item creation.
        /// </summary>
        internal Guid PrerequisiteTaskGuid
        {
            get
            {
                if (_prerequisiteTaskGuid == Guid.Empty)
                    _prerequisiteTaskGuid = Guid.NewGuid();
                return _prerequisiteTaskGuid;
            }
            // Guid.Empty is ignored, so a stored guid can't be cleared by loading an empty value.
            set
            {
                if (Guid.Empty != value)
                    _prerequisiteTaskGuid = value;
            }
        }

        /// <summary>
        /// Returns null when there is no prerequisite; otherwise creates the check task, or updates
        /// it when it is missing or its rule or value differ from Prerequisite.
        /// </summary>
        public InventoryRuleCheck PrerequisiteTask
        {
            get
            {
                if( Prerequisite == null)
                    return null;//no need to create null objects.
                InventoryRuleCheck task;
                if (!Item.TryGetItem(PrerequisiteTaskGuid, out task)                       // doesn't exist? 
                    || (task != null && task.TaskPrerequisiteCheckDefinitionHasChanged(Prerequisite.RuleGuid, Prerequisite.EvaluatedValue))) // or exists but changed
                {//so create new one!
                    task = InventoryRuleCheck.CreateOrUpdateTaskPrerequisiteTask(PrerequisiteTaskGuid,
                        Prerequisite.RuleGuid, Prerequisite.EvaluatedValue, string.Format("Prerequisite check for task '{0}'", Item.GetName(ItemGuid)));
                }
                return task;
            }
        }

        /// <summary>
        /// Deletes the prerequisite check task and clears Prerequisite; if the task can't be loaded
        /// as writeable, Prerequisite is left set.
        /// </summary>
        internal void DeletePrerequisiteTask()
        {
            if(Prerequisite == null)
                return; // nothing to remove
            InventoryRuleCheck prerequisitTask;
            if(!Item.TryGetItem(PrerequisiteTaskGuid, ItemLoadFlags.Writeable, out prerequisitTask)) 
                return; //mission failed, we'll get it another time, nothing to do
            // Reference restrictions are turned off so the delete is not blocked by items that
            // still reference the task.
            prerequisitTask.RestrictsItemReferenceDeletion = false; //we're super user - make it quiet and go away!
            prerequisitTask.Delete();
            Prerequisite = null;
        }

        private Guid _prerequisiteTaskGuid { get; set; }

        public class PrerequisiteRule
        {
            public Guid RuleGuid;
            public bool EvaluatedValue;
        }
    }
}
