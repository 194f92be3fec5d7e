using System;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Brareza.TaskManagement.Common;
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
