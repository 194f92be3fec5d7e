/*
 * Defines a client task that runs one Win32 handler on the agent and offers seven text input
 * parameters. The input list is built on top of the base's parameters. The handler list gets the
 * Win32 entry before the base adds its own. SupportedAgentPlatforms reads that handler list back,
 * so whatever OnGetClientTaskHandlerList produces decides which platform names are reported. The
 * version XML and handler XML overrides add nothing to what the base writes or reads.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.TaskManagement.ClientTask.Data;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI.ParamControls;
using System.Xml;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.ClientTask.CoreTasks
{
	/// <summary>
	///TK_Item class for AlertUserTask
	/// </summary>
	[Guid("b2968a26-e122-4a9a-8ecb-c425a6760aaa")]
	public class AlertUserTask : OnlineClientTask
	{
		#region constructors
		public AlertUserTask()
		{
		}
		#endregion
		protected override void OnGetInputParameters(TaskPropertyInfoCollection inputParams)
		{
			// Base parameters are added first, so these seven follow them in the collection, in
			// the order they are added below.
			base.OnGetInputParameters(inputParams);

			// Each parameter gets its own presentation attribute with a fixed identifying GUID,
			// the text edit control's class GUID and the same two numeric arguments, so all seven
			// are edited as plain text.
			TextParamPresentationAttribute pres_JobID = new TextParamPresentationAttribute(new Guid("43c2ca88-1f32-465c-b656-1523b4acc2cf"), typeof(TextParamEditCtrl).GUID, 36, 36);
			TextParamPresentationAttribute pres_MaxDeferTime = new TextParamPresentationAttribute(new Guid("019f5df8-da4f-42b4-880d-b9e0da9972c1"), typeof(TextParamEditCtrl).GUID, 36, 36);
			TextParamPresentationAttribute pres_PromptText = new TextParamPresentationAttribute(new Guid("210fbd46-a076-47d7-9061-f8bc582ea8db"), typeof(TextParamEditCtrl).GUID, 36, 36);
			TextParamPresentationAttribute pres_JobName = new TextParamPresentationAttribute(new Guid("89a59470-e06f-4f76-87f7-195fc67dfdf3"), typeof(TextParamEditCtrl).GUID, 36, 36);
			TextParamPresentationAttribute pres_JobDescription = new TextParamPresentationAttribute(new Guid("58ab5e9b-79ac-4e79-8989-706df9991784"), typeof(TextParamEditCtrl).GUID, 36, 36);
			TextParamPresentationAttribute pres_AlertUser = new TextParamPresentationAttribute(new Guid("1529df1f-31b0-4391-8dc6-b392231272aa"), typeof(TextParamEditCtrl).GUID, 36, 36);
			TextParamPresentationAttribute pres_AllowCancel = new TextParamPresentationAttribute(new Guid("916f0d11-0ef0-44ae-a7c1-a2b0730dd23c"), typeof(TextParamEditCtrl).GUID, 36, 36);

			inputParams.Add(new TaskPropertyInfo("@JobID", TextDisplayType.DisplayTypeItemGuid, pres_JobID));
			inputParams.Add(new TaskPropertyInfo("@MaxDeferTime", TextDisplayType.DisplayTypeItemGuid, pres_MaxDeferTime));
			inputParams.Add(new TaskPropertyInfo("@PromptText", TextDisplayType.DisplayTypeItemGuid, pres_PromptText));
			inputParams.Add(new TaskPropertyInfo("@JobName", TextDisplayType.DisplayTypeItemGuid, pres_JobName));
			inputParams.Add(new TaskPropertyInfo("@JobDescription", TextDisplayType.DisplayTypeItemGuid, pres_JobDescription));
			inputParams.Add(new TaskPropertyInfo("@AlertUser", TextDisplayType.DisplayTypeItemGuid, pres_AlertUser));
			inputParams.Add(new TaskPropertyInfo("@AllowCancel", TextDisplayType.DisplayTypeItemGuid, pres_AllowCancel));
		}

		protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
		{
			base.OnToVersionXml(xmlBuilder);
		}

		protected override void OnFromVersionXml(XmlNode itemNode)
		{
			base.OnFromVersionXml(itemNode);
		}

		protected override void OnGetClientTaskHandlerList(ClientAgentHandlerCollection handlerList)
		{
			// This is added before the base call, so the base sees the Win32 entry already present
			// when it adds its own.
			handlerList.Add("Win32", "Brareza.AlertTaskHandler");
			base.OnGetClientTaskHandlerList(handlerList);
		}

		protected override void OnGetClientAgentHandlerXml(XmlTextWriter wr)
		{
			base.OnGetClientAgentHandlerXml(wr);
		}

		public override TaskEditControlClassGuid TaskEditControl
		{
			get
			{
				//Empty classguid will force empty task form.
				return TaskEditControlClassGuid.EmptyTaskEditControlClassGuid;
			}
		}

		public override TaskTypeItemGuid TaskTypeItem
		{
			get
			{
				// A new wrapper is built on every read, always around the same fixed task type
				// GUID.
				return (new TaskTypeItemGuid("b2893499-4af4-4a3a-8daf-04170d715a2f"));
			}
		}

		public override Common.ClientTask.Platforms.PlatformInformationCollection SupportedAgentPlatforms
		{
			get
			{
				//Initialize collection with Win32.

				Common.ClientTask.Platforms.PlatformInformationCollection pic = new Common.ClientTask.Platforms.PlatformInformationCollection();

				// Every key in the handler list is collected, and all of them are reported under
				// the single Win32 platform entry; if the base adds nothing, the list holds just
				// "Win32".
				ClientAgentHandlerCollection dic_handlers = this.ClientTaskHandlerList;
				System.Collections.Specialized.StringCollection platforms = new System.Collections.Specialized.StringCollection();
				foreach(string platform in dic_handlers.Keys)
				{
					platforms.Add(platform);
				}
				pic.Add(new Common.ClientTask.Platforms.PlatformInformation(Common.ClientTask.Platforms.PlatformType.Win32, platforms));
				return pic;
			}
		}
	}
}
