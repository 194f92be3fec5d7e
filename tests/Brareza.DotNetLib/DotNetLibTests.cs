using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Data;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Xunit;

namespace Brareza.Tests
{
	public class DotNetLibTests
	{
		[Fact]
		public void ThreadPoolRunsQueuedWork()
		{
			using (var pool = new SellarixThreadPool(0, 4) { Name = "test" })
			using (var done = new CountdownEvent(10))
			{
				int sum = 0;
				for (int i = 1; i <= 10; i++)
				{
					pool.QueueWorkItem(state => { Interlocked.Add(ref sum, (int)state); done.Signal(); }, i);
				}
				Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
				Assert.Equal(55, sum);
				pool.Stop();
			}
		}

		[Fact]
		public void ParameterValuesRoundTripThroughXml()
		{
			var guid = Guid.NewGuid();
			var when = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			var values = new ParameterValueCollection
			{
				{ "@ReturnValue", -1 }, { "text", " a <b> & c " }, { "ok", true }, { "id", guid }, { "when", when },
				{ "none", null }, { "names", new[] { "x", "y" } }, { "map", new Hashtable { { "k", 5 } } }
			};

			var sw = new StringWriter();
			using (var wr = new XmlTextWriter(sw))
			{
				wr.WriteStartElement("root");
				values.ToXml(wr, "params");
				values.ToXml(wr, "input", true);
				wr.WriteElementString("after", "1");
				wr.WriteEndElement();
			}

			var r = new XmlTextReader(new StringReader(sw.ToString()));
			r.MoveToContent();
			ParameterValueCollection back = ParameterValueCollection.FromXml(r, "params");
			ParameterValueCollection input = ParameterValueCollection.FromXml(r, "input");
			r.MoveToContent();
			Assert.Equal("after", r.LocalName);

			Assert.Equal(8, back.Count);
			Assert.Equal(-1, back["@ReturnValue"]);
			Assert.Equal(" a <b> & c ", back["text"]);
			Assert.Equal(true, back["ok"]);
			Assert.Equal(guid, back["id"]);
			Assert.Equal(when, back["when"]);
			Assert.Null(back["none"]);
			Assert.Equal(new[] { "x", "y" }, (string[])back["names"]);
			Assert.Equal(5, ((Hashtable)back["map"])["k"]);
			Assert.False(input.ContainsKey("none"));

			// The stored form keeps simple values as plain text.
			ParamInfo stored = values.ToSerializedParameterCollection()["text"];
			Assert.Equal("System.String", stored.ParamType);
			Assert.Equal(" a <b> & c ", stored.ParamValue);
		}

		[Fact]
		public void LineReaderTakesACrLfSplitBetweenReadsAsOneBreak()
		{
			// The smallest buffer is 128 bytes, so the first read ends on the CR and the LF starts the next.
			var lines = new List<string>();
			var data = new MemoryStream(Encoding.ASCII.GetBytes(new string('a', 127) + "\r\nb"));
			using (var reader = new AsyncStreamLineReader(data, 128, Encoding.ASCII, line => lines.Add(line)))
			{
				reader.BeginRead();
				reader.WaitUtilEOF();
			}
			Assert.Equal(new[] { new string('a', 127), "b" }, lines);
		}

		[Fact]
		public void InfinityFormatsAsEmptyTextInsteadOfLoopingForever()
		{
			var run = Task.Run(() => FormatOps.FormatLargeNumber(double.PositiveInfinity, 0) + FormatOps.FormatMemorySize(double.NegativeInfinity));
			Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
			Assert.Equal("", run.Result);
		}

		private class WatchedSettings : BaseXmlConfigurationObject
		{
			public WatchedSettings(string path) : base(path, true) { }
			public override string DefaultConfigFilePath { get { return null; } }
			protected override void OnLoadXml(XmlNode node) { }
			protected override void OnSaveXml(XmlTextWriter wr) { wr.WriteElementString("value", "1"); }
		}

		[Fact]
		public void SavedSettingsNotifyTheirChangedListeners()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
			using (var settings = new WatchedSettings(path))
			using (var heard = new ManualResetEventSlim())
			{
				settings.Changed += (sender, e) => heard.Set();
				settings.Save();
				Assert.True(heard.Wait(TimeSpan.FromSeconds(10)));
			}
			File.Delete(path);
		}

		[Fact]
		public void TextCommandSendsANullValueAsDbNull()
		{
			using (var cmd = new SqlCommand())
			{
				DbHelper.SetupCommand(cmd, "SELECT @Name", new object[] { "@Name", SqlDbType.NVarChar, null });
				Assert.Equal(DBNull.Value, cmd.Parameters["@Name"].Value);
			}
		}
	}
}
