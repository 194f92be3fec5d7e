using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using System.Web.UI;
using System.Xml;
using Brareza.DotNetLib.Collections;
using Brareza.NS.Serialization;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.ClientTask.Data;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Events;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.Jobs.Conditions;
using Brareza.TaskManagement.Policies;
using Brareza.TaskManagement.Tokens;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.UI.Exceptions;
using Brareza.TaskManagement.UI.ParamControls;
using Xunit;

namespace Brareza.Tests
{
	public class TaskManagementTests
	{
		private const string Node = "<node designerType=\"Brareza.TaskManagement.Jobs.{0}, Brareza\" guid=\"{1}\">{2}</node>";

		[Fact]
		public void JobTreeImportedFromXmlIsWrittenBackAndReadAgain()
		{
			Guid task1 = Guid.NewGuid(), task2 = Guid.NewGuid(), version1 = Guid.NewGuid(), version2 = Guid.NewGuid();
			string group = string.Format(Node, "ServerJobNodeGroup", Guid.NewGuid(),
				"<subNodes>" + string.Format(Node, "ServerTaskJobNode", task2, "<execute taskVersionGuid=\"" + version2 + "\"/>") + "</subNodes>");
			string root = string.Format(Node, "ServerJobRoot", Guid.NewGuid(),
				"<subNodes>" + string.Format(Node, "ServerTaskJobNode", task1, "<execute taskVersionGuid=\"" + version1 + "\"/>") + group + "</subNodes>");
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<jobScript>" + root + "</jobScript>");

			BaseJobRoot imported = JobImporter.Parse60JobDocument(doc.DocumentElement);
			Assert.IsType<ServerJobRoot>(imported);
			Assert.Equal(2, imported.SubNodes.Count);

			BaseJobRoot reread = (BaseJobRoot)BaseJobNode.Load(imported.ToXml());
			Dictionary<JobNodeGuid, IBaseTaskJobNode> tasks = reread.GetTaskNodes(false);
			Assert.Equal(2, tasks.Count);
			Assert.Equal(version1, tasks[new JobNodeGuid(task1)].TaskVersionGuid.Guid);
			Assert.Equal(version2, tasks[new JobNodeGuid(task2)].TaskVersionGuid.Guid);
		}

		[Theory]
		[InlineData(5, true)]
		[InlineData(3, false)]
		public void IfThenElseJobNodeRunsTheBranchThePreviousReturnValueChooses(int previousReturnValue, bool thenBranch)
		{
			JobNodeGuid previousTask = new JobNodeGuid(Guid.NewGuid());
			PreviousReturnConditionConfig condition = new PreviousReturnConditionConfig();
			condition.ConditionList.Add(new BaseConditionEntry
			{
				Condition = ConditionLineType.Output,
				Operator = ConditionOperator.Equals,
				Output = previousTask + ".@ReturnValue",
				Value = "5"
			});
			ParameterValueCollection inputs = new ParameterValueCollection();
			inputs.Add(previousTask + "_@ReturnValue", previousReturnValue);

			ServerIfThenElseJobNode ifNode = new ServerIfThenElseJobNode();
			Guid conditionInstance = Guid.NewGuid();
			Hashtable executed = new Hashtable();
			executed[ifNode.Condition.JobNodeGuid] = new TaskInstanceGuid(conditionInstance);
			executed[conditionInstance] = condition.EvaluateCondition(inputs);
			Hashtable jobState = new Hashtable { { "@ExecutedNodes", executed } };

			Assert.Equal(ServerJobExecStatus.Continue, ifNode.Execute(jobState, null));
			Assert.Equal(thenBranch, executed.ContainsKey(ifNode.ThenGroup.JobNodeGuid));
			Assert.Equal(!thenBranch, executed.ContainsKey(ifNode.ElseGroup.JobNodeGuid));
			Assert.Equal(thenBranch, executed[ifNode.JobNodeGuid]);
		}

		// A client job's condition node names the client task server assembly as its root node does.
		[Fact]
		public void ClientConditionNodeNamesTheServerAssemblyOfTheClientJobRoot()
		{
			string root = new Brareza.TaskManagement.ClientTask.Jobs.ClientJobNode().ExecHandlerNodeType;
			Assert.EndsWith(root.Substring(root.IndexOf(',')), new Brareza.TaskManagement.ClientTask.Jobs.Conditions.ClientTaskConditionNode().ExecHandlerNodeType);
		}

		// Messages are told apart by their type guid, so a timed-out task is not taken for a killed one.
		[Fact]
		public void TimeoutAndKilledMessagesHaveTheirOwnTypeGuids()
		{
			Assert.NotEqual(typeof(Brareza.TaskManagement.Message.TaskKilledMessage).GUID, typeof(Brareza.TaskManagement.Message.TaskTimeoutMessage).GUID);
		}

		[Fact]
		public void UrgentReplicationRootInstanceReachesTheExportThroughTheOpenSerializationContext()
		{
			Guid root = Guid.NewGuid();
			using (SerializationContext outer = SerializationContext.SetContext(SerializationScope.Replication))
			using (SerializationContext urgent = SerializationContext.SetContextDefault(SerializationScope.NonCoreDataOnly))
			{
				urgent.SetReplicationParameter(BaseClientTask.RootTaskInstanceGuid, root);
				Assert.Equal(root, SerializationContext.GetContext().Parameters[BaseClientTask.RootTaskInstanceGuid]);
			}
			Assert.Null(SerializationContext.GetContext().Parameters[BaseClientTask.RootTaskInstanceGuid]);
		}

		[Fact]
		public void TokenNamesMatchExactlyOrThroughANumberedTemplate()
		{
			SimpleToken computer = new SimpleToken { BaseTokenName = "COMPUTERNAME" };
			SimpleToken disk = new SimpleToken { BaseTokenName = "DISK{0}" };
			BaseToken.LoadTokens(new Dictionary<string, BaseToken> { { "COMPUTERNAME", computer }, { "DISK{0}", disk } });
			try
			{
				Assert.Same(computer, BaseToken.GetToken("computername"));
				Assert.Same(disk, BaseToken.FindToken("DISK7"));
				Assert.Null(BaseToken.FindToken("PRINTER"));
				Assert.Null(BaseToken.FindToken("NIC7"));
			}
			finally
			{
				BaseToken.ClearTokenCache();
			}
		}

		// A status report to the DataLoader: the status events the product writes, in a status element of the
		// StatusEvent schema's namespace, pass the schema and are queued; a status element of anything else is dropped.
		[Fact]
		public void ReportedStatusIsCheckedAgainstTheSchemaAndQueued()
		{
			var task = new TaskInstanceGuid(Guid.NewGuid());
			var resource = new BrarezaResourceGuid(Guid.NewGuid());
			var version = new TaskVersionGuid(Guid.NewGuid());
			var node = new JobNodeGuid(Guid.NewGuid());
			var output = new SerializedParameterCollection { { "exitCode", new ParamInfo("System.Int32", "0") } };
			var text = new StringWriter();
			var wr = new XmlTextWriter(text);
			wr.WriteStartElement("status", "urn:statusEvt-schema");
			new BrarezaServerClientTaskStartedEvent(task, resource, version, task, node, resource).ToXml(wr);
			new ClientTaskSentIntermediateEvent(task, resource).ToXml(wr);
			new BrarezaServerClientTaskCompletedEvent(task, task, resource, output).ToXml(wr);
			new BrarezaServerClientTaskRunEvent(task, task, node, DateTime.Now, version, resource, output, resource).ToXml(wr);
			wr.WriteEndElement();

			var reporting = new StatusReporting();
			reporting.Report(text.ToString());
			reporting.Report("<status xmlns=\"urn:statusEvt-schema\"><job/></status>");
			Assert.Equal(new[] { text.ToString() }, reporting.Queued);
		}

		/// <summary>Posts to the reporting's "ReportStatusXml" request and shows its queue.</summary>
		private sealed class StatusReporting : LocalClientTaskReporting
		{
			public void Report(string statusXml)
			{
				OnReportStatusXml(new Hashtable { { "statusCollection", statusXml } }, out Hashtable answer);
			}

			public IEnumerable<string> Queued => StatusList.Select(e => e.StatusXml);
		}

		// A task server's request section: its own maxRequests holds when the request sets no overall max,
		// and a serialized ArrayOfGuid element is read back as the guid list.
		[Fact]
		public void TaskRequestSectionLimitAndGuidListAreRead()
		{
			var request = new TaskRequests("<tasks><rcs><maxRequests>10</maxRequests></rcs></tasks>");
			int max = 0;
			request.WithMaxRequests(request.Nodes[0], m => { max = m; return null; });
			Assert.Equal(10, max);

			Guid guid = Guid.NewGuid();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<allowedEps><ArrayOfGuid><guid>" + guid + "</guid></ArrayOfGuid></allowedEps>");
			Assert.Equal(new[] { guid }, Brareza.TaskManagement.DAL.GetTaskRequestsData.DeserializeGuidList(doc.DocumentElement));
		}

		private sealed class TaskRequests : Brareza.TaskManagement.DAL.GetTaskRequestsData
		{
			public TaskRequests(string requestXml) : base(Guid.Empty, requestXml, "test") { }
		}

		// A quote in a token's value stays inside the statement's string literal; a blank
		// localized-string field leaves the task input token without one.
		[Fact]
		public void TokenValuesWithQuotesOrBlankFieldsParse()
		{
			FormatToken user = new FormatToken { BaseTokenName = "USER{0}", SqlStatement = "select '{0}'" };
			Assert.Equal("select 'O''Brien'", user.Parse("USERO'Brien"));
			Assert.Equal(Guid.Empty, TaskInputToken.Parse("NAME,1,10, ").LocalizedStringGuid);
		}

		// A run whose children are all still running shows the running icon, not the success one.
		[Fact]
		public void RunWithOnlyRunningChildrenShowsTheRunningIcon()
		{
			var status = new Brareza.TaskManagement.Data.TaskExecutionInstanceExtensions.TaskExecutionInstanceChildrenStatusInfo(4, 0, 0, 0, 4, 0, 0);
			Assert.Equal(Brareza.TaskManagement.Data.TaskExecutionInstanceExtensions.TaskExecutionInstanceChildrenStatusInfo.PathIconTaskRunning, status.StatusIconPath);
		}

		// Task web controls: a plain title, filter, postback or choice must not break the page.
		[Fact]
		public void DialogHeaderShowsATitleWithAnApostropheAsText()
		{
			var text = new StringWriter();
			new DialogHeader { Text = "Bob's <b>job</b>", DescriptionText = "it's" }.RenderControl(new HtmlTextWriter(text));
			Assert.Contains("value='Bob&#39;s &lt;b&gt;job&lt;/b&gt;'", text.ToString());
			Assert.Contains("value='it&#39;s'", text.ToString());
		}

		[Fact]
		public void GridFilterMatchesTheTextOfItsEscapedCells()
		{
			var options = new BrarezaGridControlOptions { Filter = "R&D" };
			options.AddColumn("Name", "Name", string.Empty, 100, true, false, false);
			var data = new DataTable();
			data.Columns.Add("Name");
			data.Rows.Add(HttpUtility.HtmlEncode("R&D lab"));
			data.Rows.Add("amp");
			Assert.Equal(new object[] { "R&amp;D lab" }, new GridHandler().Filter(options, data).Select(r => r[0]));
		}

		[Fact]
		public void GridOptionsAreAssignedAgainOnAPostback()
		{
			var options = new BrarezaGridControlOptions();
			options.AddColumn("Name", "Name", string.Empty, 100, true, false, true);
			var control = new BrarezaGridOptionsControl { Options = options };
			Assert.Null(Record.Exception(() => control.Options = options));
		}

		[Fact]
		public void GridOptionsShowTheCurrentGrouping()
		{
			var options = new BrarezaGridControlOptions { GroupBy = 2 };
			options.AddColumn(string.Empty, "Icon", string.Empty, 20, true, false, false);
			options.AddColumn("Name", "Name", string.Empty, 100, true, false, true);
			options.AddColumn("Status", "Status", string.Empty, 100, true, false, true);
			var control = new GroupedOptions { Options = options };
			new Page().Controls.Add(control);
			Assert.Equal("Status", control.Render().SelectedItem.Text);
		}

		[Fact]
		public void PreviousOutputWithOnlyThePlaceholderIsAValidationError()
		{
			Assert.Throws<ParameterValidationException>(() => new OutputParam().GetParameterValue(true));
		}

		// The global policy's values come back from its exported XML; a value of a type the policy
		// does not store is refused when the XML is read.
		[Fact]
		public void GlobalPolicyReadsBackItsValuesAndRefusesOtherTypes()
		{
			var policy = new GlobalPolicy();
			policy.Create(Guid.Empty);
			policy.Values["retries"] = 3;
			policy.Values["name"] = "nightly";
			var copy = new GlobalPolicy();
			copy.Import(policy.Export());
			Assert.Equal(policy.Values, copy.Values);

			policy.Values["version"] = new Version(1, 0);
			Assert.Throws<SerializationException>(() => new GlobalPolicy().Import(policy.Export()));
		}

		private sealed class GlobalPolicy : TaskManagementGlobalPolicy
		{
			public Dictionary<string, object> Values => PolicyValues;
		}

		private sealed class GroupedOptions : BrarezaGridOptionsControl
		{
			public System.Web.UI.WebControls.DropDownList Render() { OnPreRender(EventArgs.Empty); return m_dropGroup; }
		}

		private sealed class GridHandler : BrarezaGridCallbackHandler
		{
			public List<DataRow> Filter(BrarezaGridControlOptions options, DataTable data) => FilterData(options, data);
		}

		/// <summary>Previous-output mode chosen while the job has no earlier outputs.</summary>
		private sealed class OutputParam : JobBasedParamPresentationControl
		{
			protected override void CreateChildControls()
			{
				m_dropSpecifyType.Items.Add("value");
				m_dropSpecifyType.Items.Add("output");
				m_dropSpecifyType.SelectedIndex = 1;
				UpdateTaskOutputDropDown(new TaskOutputDisplayCollection());
			}
		}
	}
}
