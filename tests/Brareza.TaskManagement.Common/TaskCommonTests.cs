using System;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Configuration;
using Brareza.TaskManagement.Common.ClientTask.Data;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.TaskManagement.Common.ClientTask.SiteServer;
using Brareza.TaskManagement.Common.ClientTask.Tickle;
using Brareza.TaskManagement.Common.Constants;
using Brareza.TaskManagement.Common.XmlHttp;
using Xunit;

namespace Brareza.Tests
{
	public class TaskCommonTests
	{
		[Fact]
		public void TickleMessageIsReadBackAsWritten()
		{
			var guid = Guid.NewGuid();
			var sent = new EndpointTrustInfoMessage
			{
				ResourceGuid = new BrarezaResourceGuid(guid), IsResource = true,
				TrustState = EndpointTrustState.RevokedRegistration, PublicKey = new byte[] { 1, 2, 250 }
			};

			var r = new XmlTextReader(new StringReader(sent.ToString()));
			Assert.Equal(MessageType.EndpointTrustInfo, BaseMessage.GetMessageType(r));
			var read = new EndpointTrustInfoMessage();
			read.FromXml(r);

			Assert.Equal(guid, read.ResourceGuid.Guid);
			Assert.True(read.IsResource);
			Assert.Equal(EndpointTrustState.RevokedRegistration, read.TrustState);
			Assert.Equal(new byte[] { 1, 2, 250 }, read.PublicKey);
			Assert.Equal("EndpointTrustInfo:RevokedRegistration", read.ToString('L'));
		}

		private sealed class EchoCallback : BaseXmlXmlHttpCallback
		{
			protected override void WriteResponse(XmlTextWriter wr)
			{
				if (Request.QueryString["fail"] != null)
					throw new InvalidOperationException("broken");
				wr.WriteElementString("echo", Request.QueryString["a"]);
			}
		}

		/// <summary>Answers one request for a query string and keeps the response body.</summary>
		private sealed class Worker : HttpWorkerRequest
		{
			private readonly string _query;
			public readonly MemoryStream Body = new MemoryStream();
			public Worker(string query) { _query = query; }
			public override string GetUriPath() { return "/Echo.aspx"; }
			public override string GetQueryString() { return _query; }
			public override string GetRawUrl() { return "/Echo.aspx?" + _query; }
			public override string GetHttpVerbName() { return "GET"; }
			public override string GetHttpVersion() { return "HTTP/1.0"; }
			public override string GetRemoteAddress() { return "127.0.0.1"; }
			public override int GetRemotePort() { return 40000; }
			public override string GetLocalAddress() { return "127.0.0.1"; }
			public override int GetLocalPort() { return 80; }
			public override void SendStatus(int statusCode, string statusDescription) { }
			public override void SendKnownResponseHeader(int index, string value) { }
			public override void SendUnknownResponseHeader(string name, string value) { }
			public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }
			public override void SendResponseFromFile(string filename, long offset, long length) { }
			public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
			public override void FlushResponse(bool finalFlush) { }
			public override void EndOfRequest() { }
		}

		private static XmlElement Call(string query)
		{
			var worker = new Worker(query);
			var context = new HttpContext(worker);
			new EchoCallback().ProcessRequest(context);
			context.Response.Flush();
			var doc = new XmlDocument();
			doc.LoadXml(Encoding.UTF8.GetString(worker.Body.ToArray()).TrimStart('\uFEFF'));
			return doc.DocumentElement;
		}

		private static XmlTextReader RoundTrip(Action<XmlTextWriter> write)
		{
			var sw = new StringWriter();
			write(new XmlTextWriter(sw));
			return new XmlTextReader(new StringReader(sw.ToString()));
		}

		[Fact]
		public void CommandDefinitionsAreReadBackAsWritten()
		{
#pragma warning disable 618
			var sql = new SqlCommandDefinition("select 1 where 1 < 2", System.Data.CommandType.Text);
			Assert.Equal(sql.Command, new SqlCommandDefinition(RoundTrip(w => sql.ToXml(w, "sql")), "sql").Command);
#pragma warning restore 618
			var proc = new StoredProcedureDefinition { Command = "[dbo].[a&b]" };
			var read = new StoredProcedureDefinition(RoundTrip(w => proc.ToXml(w, "storedProc")), "storedProc");
			Assert.Equal("[dbo].[a&b]", read.Command);
			Assert.Empty(read.ParamTypeValue);
		}

		[Fact]
		public void PlatformProvidersAreReadBackAsWritten()
		{
			var set = new ProviderBaseInformationCollection(PlatformType.Windows);
			set.Add(new ProviderBaseInformation(Guid.NewGuid(), "A.B, A"));
			var sent = new ProviderInformationByTypeCollection();
			sent.Add(PlatformType.Windows, set);
			sent.Add(PlatformType.Any, new ProviderBaseInformationCollection(PlatformType.Any));

			var read = new ProviderInformationByTypeCollection();
			read.FromXml(RoundTrip(w => sent.ToXml(w, "platformManager")), "platformManager");
			Assert.Empty(read[PlatformType.Any]);
			Assert.Equal("A.B, A", Assert.Single(read[PlatformType.Windows]).m_typeAndAssembly);
		}

		[Fact]
		public void TaskUpdateIntervalKeepsItsDefaultAndFloor()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<r><c><events/><tickle clientToServerTicklePort='1' serverToNSTicklePort='2' minIntervalBetweenTickleMSec='3'/><taskDownload/></c></r>");
			var options = TaskServiceConfiguration.ExportOptions.Base;
			Assert.Equal(180000, TaskServiceConfiguration.FromXml(doc.DocumentElement, "c", options).TaskUpdateIntervalMSec);
			((XmlElement)doc.SelectSingleNode("//taskDownload")).SetAttribute("taskUpdateIntervalMSec", "50");
			Assert.Equal(10000, TaskServiceConfiguration.FromXml(doc.DocumentElement, "c", options).TaskUpdateIntervalMSec);
		}

		[Fact]
		public void ReloadedServerConfigurationStillNotifiesItsListeners()
		{
			const string xml = "<configuration><clientTaskServer maxComputers='{0}'/><tickle serverName='s' serverTcpPort='1' clientTcpPort='2' intervalMSec='3'/>"
				+ "<dataSource type='t' assembly='a' configPath='c'/><nsConnection type='t' assembly='a'/><remoteClientTaskManager maxTaskInstancesPerMachine='1'/>"
				+ "<platformInfo maxRetriesToSetPlatform='1'><platformManager/></platformInfo></configuration>";
#pragma warning disable 618
			var config = new ServerConfiguration();
#pragma warning restore 618
			var changed = ClientTaskServerConfiguration.ChangedSettingsType.None;
			config.ClientTaskServerConfiguration.OnLoadSettingsChanged += (sender, type) => changed = type;
			config.FromXml(string.Format(xml, 10));
			config.FromXml(string.Format(xml, 20));
			Assert.Equal(ClientTaskServerConfiguration.ChangedSettingsType.MaxComputers, changed);
		}

		[Fact]
		public void XmlHttpCallbackFramesItsAnswerAndFailures()
		{
			XmlElement ok = Call("a=hello");
			Assert.Equal("response", ok.Name);
			Assert.Equal("success", ok.GetAttribute("result"));
			Assert.Equal("hello", ok.SelectSingleNode("echo").InnerText);

			XmlElement failed = Call("fail=1");
			Assert.Equal("failure", failed.GetAttribute("result"));
			Assert.Contains("broken", failed.GetAttribute("description"));
		}
	}
}
