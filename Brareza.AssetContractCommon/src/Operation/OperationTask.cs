using System;
using System.Resources;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brareza.AssetContractCommon.Operation.Controls;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.ServerTasks;
using Brareza.NS.Logging;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution;
using Brareza.DotNetLib.Collections;

using System.Xml;
using Brareza.AssetContractCommon.Operation.PresentationAttributes;
using Brareza.TaskManagement.Data;
using Brareza.NS.ResourceManagement.Database;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon.Operation;

using Brareza.AssetContractCommon.Operation.DisplayType;
using System.Threading;
using System.Security.Principal;

using Brareza.NS.Security;
using Brareza.TaskManagement.UI.Exceptions;


namespace Brareza.AssetContractCommon.Operation
{
	[Guid("0c40a232-bbb2-477f-a05b-8501930b86a1")]
	public class OperationTask: BaseServerTask, IItemPresentation
	{
		/// <summary>
		/// Created on first use and kept for the life of the process; it only reads resource
		/// strings.
		/// </summary>
		private static OperationTaskStrings m_resMgr;
		private static OperationTaskStrings resMgr
		{ 
			get
			{
				if(m_resMgr == null)
				{
					m_resMgr = new OperationTaskStrings();
				}
				return m_resMgr;
			}
		}
        [GuidAttribute("c249f229-1835-4ced-bd07-12e42ffdcd1e")]
        protected class OperationTaskStrings : BrarezaResourceManager
{
    public OperationTaskStrings()
        : base(typeof(OperationTask))
    {
    }
    public string INVALIDLICENSE { get { return GetString("InvalidLicense"); } }
    public string INVALIDASSETLICENSE { get { return GetString("InvalidAssetLicense"); } }
}
///<summary>
/// guid for the task type item(LinkToTask item) refered by OperationTask 
///</summary>
private System.Guid m_taskTypeGuid;
///<summary>
/// OperationGuid is guid for the operation related to this task instance.
/// It is a utility guid.
///</summary>
        public System.Guid OperationGuid
        {
            // Resolved on every read by loading the task type item, so it fails until TaskTypeGuid
            // has been set by the constructor or by OnFromXml.
            get
            {
                if (Guid.Empty != TaskTypeGuid)
                {
                    OperationTaskType taskType = Item.GetItem<OperationTaskType>(TaskTypeGuid);
                    return taskType.OperationGuid;
                }
                // A task with no task type cannot resolve its operation, so every caller that
                // needs the operation stops here.
                throw new ArgumentException("Task Type Guid is not defined");
            }
        }
        /// <summary>
        /// read/write guid for the task type item(LinkToTask item) refered by OperationTask
        /// </summary>
        public System.Guid TaskTypeGuid
        {
            get
            {
                return m_taskTypeGuid;
            }
            set
            {
                m_taskTypeGuid = value;
            }
        }
        /// <summary>
        /// Input Value Mapping indicates the current values of input parameters.
        /// These values would be used at runtime. This is what the user supplies.
        /// Ideally this should be a dictionary indexed by Guid the input param name - but as objects
        /// dont support a guid index,use the input param name which we assume will be unique.
        /// </summary>
        private ParameterValueCollection m_inputValues = new ParameterValueCollection();
        ///<summary>
		///<para>InputValueMapping indicates the current values of input parameters.</para>
		///<para>These should be used at runtime. This is what the user supplies.</para>
        ///</summary>
        public ParameterValueCollection InputValueMapping
        {
            get
            {
                return m_inputValues;
            }
            set
            {
                m_inputValues = value;
            }
        }

        public readonly string operationUIReferenceName = "operationUI";


        ///<summary>
        ///OperationTask constructor
        /// </summary>
        public OperationTask() { }

        /// <summary>
        /// OperationTask constructor 
        /// </summary>
        /// <param name="taskTypeGuid"></param>
        public OperationTask(System.Guid taskTypeGuid)
        {
            this.TaskTypeGuid = taskTypeGuid;
        }

        protected override void OnProcessPreExecuteInputParameters(	ParameterValueCollection inputParameters,
																	System.Collections.Generic.IList<string> userRoles)
        {
            base.OnProcessPreExecuteInputParameters(inputParameters, userRoles);
            // The value is not used in this method.
            string name = SecurityContextManager.GetAuthenticationNameFromContext();
            Operation items = Item.GetItem<Operation>(this.OperationGuid);
            // The handler can be null, and then no operation-specific security check is made
            // beyond the base class.
            IOperationSecurityHandler securityHandler = HandlerFactory.GetSecurityHandler(items);
            if (securityHandler != null)
            {
                securityHandler.CheckSecurity(inputParameters, userRoles);
            }
	        #region Check for valid license
	        bool IsValidLicense = false;
	        System.Guid ConcurrentLicenseProduct = System.Guid.Empty;
	        // The helper also reports which product the licence check was made against, through
	        // the out parameter.
	        IsValidLicense = GeneralConcurrentLicenseHelp.HaveValidProductLicenseForTasks(TaskTypeGuid, out ConcurrentLicenseProduct);
	        if (!IsValidLicense)
	        {
		        // A failed licence check only blocks execution for the asset product and the CMDB
		        // product; for any other product the task goes on.
		        if (ConcurrentLicenseProduct==AssetConstants.AssetProductGuid||ConcurrentLicenseProduct == AssetContractCommonConstants.CMDBProductGuid)
		        {
			        EventLog.ReportError(string.Format("Invalid license for task type {0}", TaskTypeGuid));
			        // The asset product gets its own message; the CMDB product gets the general
			        // licence message.
			        throw new UIValidationException(ConcurrentLicenseProduct == AssetConstants.AssetProductGuid ? resMgr.INVALIDASSETLICENSE : resMgr.INVALIDLICENSE);
		        }
	        }
	        #endregion Check for valid license
        }


        protected override void OnProcessPreExecute(ITaskExecutionInstance instance, System.Collections.Generic.IList<string> userRoles)
        {
	        try
	        {
		        base.OnProcessPreExecute(instance, userRoles);
		        string name = SecurityContextManager.GetAuthenticationNameFromContext();
		        // Both keys are removed only when both are present. If just one is present, the
		        // Add below for that key meets a duplicate, and the catch swallows the failure.
		        if (instance.InputParameterValues.ContainsKey("AuditUserName") && instance.InputParameterValues.ContainsKey("AuditMachineName"))
		        {
			        instance.InputParameterValues.Remove("AuditUserName");
			        instance.InputParameterValues.Remove("AuditMachineName");
		        }
		        // The audit user and machine are always taken from the current security context,
		        // never from the caller. A null name is stored as an empty string.
		        instance.InputParameterValues.Add("AuditUserName",
			        SecurityContextManager.GetAuthenticationNameFromContext() ==
			        null ? string.Empty : SecurityContextManager.GetAuthenticationNameFromContext());
		        instance.InputParameterValues.Add("AuditMachineName",
			        SecurityContextManager.GetClientMachineNameFromContext() ==
			        null ? string.Empty : SecurityContextManager.GetClientMachineNameFromContext());
	        }
	        catch (Exception ex)
	        {
		        // Failures are logged and not rethrown, so execution goes on and OnExecute may
		        // find the audit keys missing.
		        EventLog.ReportError(ex.ToString(), "OnProcessPreExecute");
	        }
        }

        /// <summary>
        /// Do the actual task execution here.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns>An ExecutionResult object.</returns>
        protected override ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
        {
	        var outputParams = new ParameterValueCollection();
	        try
	        {
		        Operation operation = Item.GetItem<Operation>(this.OperationGuid);
		        IOperationHandler operationHandler = HandlerFactory.GetHandler(operation);
		        #region Singleton Operation Support
		        // For a singleton operation, a named system-wide mutex makes every run with the
		        // same SingletonName wait for the one before it, across processes on the machine.
		        Mutex singeltonMutex = null;
		        try
		        {
			        if (operation.IsSingleton)
			        {
				        singeltonMutex = new Mutex(false, operation.SingletonName);
				        // Waits with no timeout, so a run that never releases the mutex blocks
				        // every later run of that operation.
				        singeltonMutex.WaitOne();
			        }
			        // The database context carries the audit user and machine that
			        // OnProcessPreExecute added, so those two keys must be present here.
			        using (
				        ResourceDatabaseContext context =
					        ResourceDatabaseContext.GetContext((string)instance.InputParameterValues["AuditUserName"],
						        (string)instance.InputParameterValues["AuditMachineName"])
					)
			        {
				        // Returning inside the using block disposes the context before the finally
				        // block releases the mutex.
				        return operationHandler.Execute(instance.InputParameterValues, outputParams);
			        }
		        }
		        finally
		        {
			        // Releases only what this thread acquired; for a non-singleton operation the
			        // mutex is still null and is never touched.
			        if (operation.IsSingleton)
			        {
				        singeltonMutex.ReleaseMutex();
			        }
		        }
		        #endregion Singleton Operation Support
	        }
	        catch (Exception ex)
	        {
		        // Any failure, including a failed mutex wait or handler error, is logged and
		        // turned into a completed result with code -1 and success false, not thrown.
		        EventLog.ReportError(ex.ToString(), "OnExecute");
		        return ExecutionResult.Completed(-1, false, outputParams);
	        }
        }

        //构建task编辑界面需要的输入参数
        protected override void OnGetInputParameters(TaskPropertyInfoCollection inputParams)
        {
            base.OnGetInputParameters(inputParams);
            Operation operation = Item.GetItem<Operation>(this.OperationGuid);
            // Only the first operationUI reference is used; the operation is expected to have at
            // least one.
            ItemReferenceCollection opUIRefParam = operation.References[operationUIReferenceName];
            ItemReference control = opUIRefParam.GetFirst(operationUIReferenceName);
            OperationUIItems opUIItem = Item.GetItem<OperationUIItems>(control.ChildItemGuid);

            foreach (string key in operation.inParameters.Keys)
            {
                ParameterDetails parameterDetails = operation.inParameters[key];
                TaskPropertyInfo propInfo;
                // A saved value is offered as the current value only when it is present and not
                // null; otherwise the property starts empty.
                if (this.InputValueMapping.ContainsKey(key) && this.InputValueMapping[key] != null)
                {
                    propInfo = new TaskPropertyInfo(key, true, this.InputValueMapping[key], parameterDetails.ParamTypeGuid,
                                new Attribute[] { new DisplayTypeSeededParamPresentationAttribute(parameterDetails.LblStringGuid,
                                                parameterDetails.CtrlStringGuid,
                                                (System.Guid)opUIItem.ParamControlGuids[key],
                                                parameterDetails.ParamTypeGuid) }
                                );
                }
                else
                {
                    propInfo = new TaskPropertyInfo(key, true, null, parameterDetails.ParamTypeGuid,
                                new Attribute[] { new DisplayTypeSeededParamPresentationAttribute(parameterDetails.LblStringGuid,
                                                parameterDetails.CtrlStringGuid,
                                                (System.Guid)opUIItem.ParamControlGuids[key],
                                                parameterDetails.ParamTypeGuid) }
                                );
                }
                inputParams.Add(propInfo);
            }
        }

        protected override void OnGetOutputProperties(TaskPropertyInfoCollection outputProps)
        {
            base.OnGetOutputProperties(outputProps);
            Operation operation = Item.GetItem<Operation>(this.OperationGuid);
            ItemReferenceCollection opUIRefParam = operation.References[operationUIReferenceName];
            ItemReference control = opUIRefParam.GetFirst(operationUIReferenceName);
            OperationUIItems opUIItem;
            foreach (string key in operation.outParameters.Keys)
            {
                // The UI item is loaded again on each pass; it is the same item every time.
                opUIItem = Item.GetItem<OperationUIItems>(control.ChildItemGuid);
                ParameterDetails parameterDetails = operation.outParameters[key];
                // Output properties never carry a value; only their presentation is described.
                TaskPropertyInfo propInfo = new TaskPropertyInfo(key, true, null,
                                                                    parameterDetails.ParamTypeGuid,
                                new Attribute[] { new DisplayTypeSeededParamPresentationAttribute(parameterDetails.LblStringGuid,
                                                                                    parameterDetails.CtrlStringGuid,
                                                                                    (System.Guid) opUIItem.ParamControlGuids[key],
                                                                                    parameterDetails.ParamTypeGuid) }
                                );

                outputProps.Add(propInfo);
			}
        }

        #region BaseServerTask Members

        public override TaskEditControlClassGuid TaskEditControl
        {
            get { return new TaskEditControlClassGuid(typeof(TaskEditOperationControl).GUID); }
        }

        public override TaskTypeItemGuid TaskTypeItem
        {
            get { return new TaskTypeItemGuid(this.TaskTypeGuid); }
        }

        #endregion

        #region IItemPresentation Members
        /// <summary>
        /// Standard method to return the image to display on the treenode associated with a content node that
        /// references this item. The content nodes use the image from their referenced items.
        /// If a content node's child item implements this method (or protected OnGetTreeNodeImage) then
        /// the image is obtained from that method. Also, ReportReference (in IReport) and also TaskReference (in IServerTaskReference)
        /// override this method. Otherwise, it returns null and then the default class image of the item is displayed.
        /// </summary>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            // The task takes its tree icon from its task type item when that item supports
            // presentation.
            IItemPresentation item = Item.GetItem(this.TaskTypeGuid) as IItemPresentation;
            if (item != null)
            {
                //we delagte the GetTreeNodeImage to the task type item
                return item.GetTreeNodeImage(treeNodeImage);
            }
            else
            {
                // default to task image
                return "/Brareza/Images/icn20Tasks.gif";
            }
        }

        #endregion

  #region Xml storage
  /// <summary>
  /// Populate the taskType based on the given node
  /// </summary>
  /// <param name="itemNode"></param>
  protected override void OnFromXml(XmlNode itemNode)
  {
   base.OnFromXml(itemNode);
   //Adding code for Selected OperationTaskType
   XmlNode taskTypeNode = itemNode.SelectSingleNode("taskType");
   if (!string.IsNullOrEmpty(taskTypeNode.Attributes["Guid"].Value))
   {
    TaskTypeGuid = new Guid(taskTypeNode.Attributes["Guid"].Value);
   }
   else
   {
    // An empty Guid attribute is rejected because OperationGuid cannot be resolved without it.
    throw new ArgumentException("Expected task type Guid which was not supplied");
   }
  }
  /// <summary>
  /// Writes the task type guid as the Guid attribute of a taskType element,
  /// then the base item xml.
  /// </summary>
  protected override void OnToXml(XmlTextWriter xmlBuilder)
  {
   // Written before the base xml, in the element shape that OnFromXml reads back.
   xmlBuilder.WriteStartElement("taskType");
   xmlBuilder.WriteAttributeString("Guid", this.TaskTypeGuid.ToString());
   xmlBuilder.WriteEndElement();
   base.OnToXml(xmlBuilder);
  }
  
  #endregion
  #region Version Xml storage

  /// <summary>
  /// Writes the base version xml and then, if any input parameter values are set,
  /// an inParameterValues element holding each value as serialized by the
  /// display type of its parameter.
  /// </summary>
  protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
  {
   #region New Generalized In Parameter-DualMode
   base.OnToVersionXml(xmlBuilder);
   // The inParameterValues element is left out entirely when there are no values; OnFromVersionXml
   // then reads an empty list and clears the mapping.
   if (this.InputValueMapping.Count > 0)
   {
    xmlBuilder.WriteStartElement("inParameterValues");
    Operation operation = Item.GetItem<Operation>(this.OperationGuid);
    foreach (string key in this.InputValueMapping.Keys)
    {
     // Every stored key must still be an input parameter of the operation, and its type item must
     // implement IAssetDisplayType, or the write fails.
     Guid typeGuid = operation.inParameters[key].ParamTypeGuid;
     IAssetDisplayType assetDisplayType = Item.GetItem(typeGuid) as IAssetDisplayType;
     object val = this.InputValueMapping[key];
     // Each display type writes its own value element, which OnFromVersionXml expects as
     // parameterValue with a name attribute.
     assetDisplayType.GenerateInParameterValuesXML(xmlBuilder, key, val);
    }
    xmlBuilder.WriteEndElement();
   }
   #endregion New Generalized In Parameter-DualMode
  }
  /// <summary>
  /// Reads the base version xml and then rebuilds the input parameter values from
  /// the inParameterValues/parameterValue nodes, each through the display type
  /// of its parameter.
  /// </summary>
  protected override void OnFromVersionXml(XmlNode itemNode)
  {
   base.OnFromVersionXml(itemNode);
   XmlNodeList inParams = itemNode.SelectNodes("inParameterValues/parameterValue");
   Operation operation = Item.GetItem<Operation>(this.OperationGuid);
   // Cleared first, so values left over from an earlier load do not survive; the xml fully
   // replaces the mapping.
   this.InputValueMapping.Clear();
   foreach (XmlNode node in inParams)
   {
    Guid typeGuid = operation.inParameters[node.Attributes["name"].Value].ParamTypeGuid;
    IAssetDisplayType assetDisplayType = Item.GetItem(typeGuid) as IAssetDisplayType;
    object val = assetDisplayType.GenerateInParameterValues(node);
    // A duplicate parameter name in the xml makes this Add fail.
    this.InputValueMapping.Add(node.Attributes["name"].Value, val);
   }
  }
  #endregion Version Xml storage
 }
}
