using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.UI;
using System.Xml;
using Brareza.AssetContractCommon.Controls;
using Brareza.AssetContractCommon.Operation;
using Brareza.AssetContractCommon.Tasks;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common.Execution;
using Xunit;

namespace Brareza.Tests
{
	public class AssetContractTests
	{
		public static bool Halve(int value, out int half)
		{
			half = value / 2;
			return value % 2 == 0;
		}

		private static Operation OperationWith(string handlers)
		{
			var doc = new XmlDocument();
			doc.LoadXml("<handlers>" + handlers + "</handlers>");
			return new Operation { HandlerXML = doc.DocumentElement };
		}

		[Fact]
		public void HandlerFactoryTakesTheFirstRunHandlerAndTheLastSecurityHandler()
		{
			Operation operation = OperationWith("<handler type='Security' functionName='first'/><handler type='Schedule' scheduleGuid='x'/>"
				+ "<handler type='StaticFunction'/><handler type='Security' functionName='last'/>");

			Assert.IsType<ScheduleHandler>(HandlerFactory.GetHandler(operation));
			Assert.Equal("last", HandlerFactory.GetSecurityHandler(operation).HandlerXML.Attributes["functionName"].Value);
			Assert.Null(HandlerFactory.GetSecurityHandler(OperationWith("<handler type='Schedule'/>")));
			Assert.Throws<ArgumentException>(() => HandlerFactory.GetHandler(OperationWith("<handler type='Security'/>")));
		}

		[Fact]
		public void StaticMethodHandlerCallsTheNamedMethodAndHandsBackItsOutParameters()
		{
			IOperationHandler handler = HandlerFactory.GetHandler(OperationWith("<handler type='StaticFunction' assembly='"
				+ typeof(AssetContractTests).Assembly.FullName + "' typeName='" + typeof(AssetContractTests).FullName + "' functionName='Halve'/>"));
			Assert.IsType<StaticMethodHandler>(handler);

			var output = new ParameterValueCollection();
			ExecutionResult odd = handler.Execute(new ParameterValueCollection { { "value", 7 } }, output);
			Assert.False(odd.Success);
			Assert.Equal(-1, odd.ReturnValue);
			Assert.Equal(3, output["half"]);

			ExecutionResult even = handler.Execute(new ParameterValueCollection { { "value", 8 } }, new ParameterValueCollection());
			Assert.True(even.Success);
			Assert.Equal(0, even.ReturnValue);
		}

		[Fact]
		public void AssetOwnerCsvIsSplitOnNewlinesAndCommasOnly()
		{
			DataTable table = AssetOwnersSyncTask.csvToDataTable("_rowId,_childAssetGuid\r\n1,a\r\n\n2,b", true);
			Assert.Equal(new[] { "_rowId", "_childAssetGuid" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
			Assert.Equal(2, table.Rows.Count);
			Assert.Equal("a", table.Rows[0][1]);
			Assert.Equal("b", table.Rows[1][1]);

			Assert.Equal("col2", AssetOwnersSyncTask.csvToDataTable("x,y", false).Columns[1].ColumnName);
			Assert.Equal(0, AssetOwnersSyncTask.csvToDataTable("\n\n", true).Columns.Count);
			Assert.Throws<IndexOutOfRangeException>(() => AssetOwnersSyncTask.csvToDataTable("a,b\n1", true));
		}

		[Fact]
		public void AssetSummaryPortalItemReplacesItsResourceTypeReference()
		{
			var item = new Brareza.AssetContractCommon.AssetSummaryPortalItem();
			Guid second = Guid.NewGuid();
			Assert.Equal(Guid.Empty, item.ResourceTypeGuid);
			item.ResourceTypeGuid = Guid.NewGuid();
			item.ResourceTypeGuid = second;
			Assert.Equal(second, item.ResourceTypeGuid);
			Assert.Equal(1, item.References["resourcetypesummary"].Count);
		}

		[Fact]
		public void EditFilterSkipsABadEntryWhenAskedToIgnoreBadEntries()
		{
			string xml = "<editFilter name='f'><entry><guid>not-a-guid</guid><type>DataClass</type><name>bad</name></entry>"
				+ "<entry><guid>" + Guid.NewGuid() + "</guid><type>DataClass</type><name>good</name></entry></editFilter>";
			var filter = new Brareza.AssetContractCommon.EditFilters.EditFilter(xml, true);
			Assert.Equal("good", Assert.Single(filter).Name);
		}

		[Fact]
		public void OwnershipWithOnlyNullPercentagesIsNotComplete()
		{
			var table = new DataTable();
			table.Columns.Add("Ownership Percentage", typeof(decimal));
			table.Rows.Add(DBNull.Value);
			Assert.False(Brareza.AssetContractCommon.Utilities.OwnershipHelper.IsOwnershipPercentageComplete(table));
		}

		public class PersistedSettings
		{
			[Brareza.AssetContractCommon.Settings.XmlPersist] public string Unset { get; set; }
			[Brareza.AssetContractCommon.Settings.XmlPersist] public string Text { get; set; }
		}

		[Fact]
		public void PersistedSettingsRoundTripANullAndMarkupCharacters()
		{
			var writer = new System.IO.StringWriter();
			var xml = new XmlTextWriter(writer);
			xml.WriteStartElement("item");
			Brareza.AssetContractCommon.Settings.XmlPersistAttribute.Write(new PersistedSettings { Text = "a & <b>" }, xml);
			xml.WriteEndElement();

			var doc = new XmlDocument();
			doc.LoadXml(writer.ToString());
			var read = new PersistedSettings();
			Brareza.AssetContractCommon.Settings.XmlPersistAttribute.Read(read, doc.DocumentElement);
			Assert.Equal("", read.Unset);
			Assert.Equal("a & <b>", read.Text);
		}

		private sealed class OwnersSync : AssetOwnersSyncTask
		{
			public bool Run(string data) { return AssetOwnersSync(data); }
		}

		[Fact]
		public void AssetOwnersSyncSkipsChildAssetsNamedByMoreThanOneRow()
		{
			Guid child = Guid.NewGuid();
			string csv = "_rowId,_childAssetGuid,_ResourceGuid,_ownerGuids\n"
				+ "1," + child + "," + Guid.NewGuid() + "," + Guid.NewGuid() + "\n"
				+ "2," + child + "," + Guid.NewGuid() + "," + Guid.NewGuid();

			// Both rows name the same child, so nothing is loaded or saved and the run completes.
			Assert.True(new OwnersSync().Run(csv));
			Assert.True(new OwnersSync().Run("_rowId,_other\n1,x"));
			Assert.Throws<Brareza.NS.Exceptions.BrireRenException>(() => new OwnersSync().Run("_rowId,_childAssetGuid\n1,not-a-guid"));
		}

		[Fact]
		public void BigintAttributeTextParsesAsANumber()
		{
			Assert.Equal(5000000000L, LocalisationHelper.ParseAttribValue("5000000000", "bigint"));
		}

		[Fact]
		public void AttributeValueFormatsUnderAReadOnlyUICulture()
		{
			CultureInfo previous = Thread.CurrentThread.CurrentUICulture;
			try
			{
				Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
				Assert.Equal("42", LocalisationHelper.GenerateAttributeValue(42, "int"));
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = previous;
			}
		}

		[Fact]
		public void AssetStatusSubscriberChangesOnlyAssetsTheUserMayModify()
		{
			var canChange = typeof(Brareza.AssetContractCommon.NPSubscribers.AssetStatusSubscriber).GetMethod("CanChange", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			var subscriber = new Brareza.AssetContractCommon.NPSubscribers.AssetStatusSubscriber();
			var asset = new Brareza.Resource.StandardResources.FixedAssetResource { ItemAttributes = Brareza.NS.ItemManagement.ItemAttributes.CanRead | Brareza.NS.ItemManagement.ItemAttributes.CanModify };
			Assert.True((bool)canChange.Invoke(subscriber, new object[] { asset }));
			asset.ItemAttributes = Brareza.NS.ItemManagement.ItemAttributes.CanRead;
			Assert.False((bool)canChange.Invoke(subscriber, new object[] { asset }));
		}

		[Fact]
		public void AccessKeyButtonRendersACaptionHoldingAnAmpersand()
		{
			var button = new AccessKeyButton { ID = "save", Text = "Sa_v_e & Close" };
			var text = new StringWriter();
			button.RenderControl(new HtmlTextWriter(text));
			Assert.Contains("Sa<u>v</u>e &amp; Close</button>", text.ToString());
		}

		[Fact]
		public void QueuingQueryKeepsEveryBatchAReaderDequeuesWhileTheWorkerEnqueues()
		{
			var queue = new Brareza.AssetContractCommon.Controls.ComboPicker.QueuingQuery("select 1", null);
			const int batches = 200000;
			Exception failure = null;
			var worker = new Thread(() => { try { for (int i = 0; i < batches; i++) queue.Enqueue(i); } catch (Exception e) { failure = e; } });
			worker.Start();
			int read = 0;
			while (worker.IsAlive || queue.Count > 0)
			{
				if (queue.Count > 0 && queue.Dequeue() != null)
					read++;
			}
			Assert.Null(failure);
			Assert.Equal(batches, read);
		}

		[Fact]
		public void ItemPickerParameterHandsItsResourceTypeFilterToThePicker()
		{
			var control = new GenericItemPickerParameterControl { ResourceTypeFilter = Brareza.AssetContractCommon.GeneralConstants.constCostCenterTypeGuid };
			control.DataBind();
			Assert.Equal(Brareza.AssetContractCommon.GeneralConstants.constCostCenterTypeGuid.ToString(), control.ClassGuid);
		}

		[Fact]
		public void ResourcePickerOpenerRaisesChange2OnlyWhenTheSelectionChanges()
		{
			var picker = new ResourcePickerOpenerControl();
			int changes = 0;
			picker.Change2 += (sender, e) => changes++;
			var returned = (System.Web.UI.HtmlControls.HtmlInputHidden)picker.FindControl("ReturnValue2");
			string selection = "<Items><Item guid='" + Guid.NewGuid() + "'/></Items>";
			returned.Value = selection;
			picker.RaisePostBackEvent("");
			returned.Value = selection;
			picker.RaisePostBackEvent("");
			Assert.Equal(1, changes);
		}
	}
}
