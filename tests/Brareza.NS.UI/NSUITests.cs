using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using Brareza.NS.ContextManagement;
using Brareza.NS.Scheduling;
using Brareza.NS.UI.Calendar.Importing;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI;
using Brareza.NS.UI.SiteServer;
using Brareza.NS.UI.WebHandlers;
using Xunit;

namespace Brareza.Tests
{
	public class NSUITests
	{
		private class TestPage : Page
		{
			private readonly Control control;
			public TestPage(Control control) { this.control = control; }
			protected override void OnInit(EventArgs e) { base.OnInit(e); HtmlForm form = new HtmlForm(); Controls.Add(form); form.Controls.Add(control); }
		}

		private class TestApplication : BrarezaWebApplication
		{
			public void PreRequestHandlerExecute() { Application_PreRequestHandlerExecute(this, EventArgs.Empty); }
		}

		/// <summary>Hands the request to the application object as ASP.NET would, with the application started.</summary>
		private static void Attach(HttpApplication app)
		{
			Type factory = typeof(HttpApplication).Assembly.GetType("System.Web.HttpApplicationFactory");
			factory.GetField("app_start_needed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(factory.GetField("theFactory", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null), false);
			typeof(HttpApplication).GetField("context", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, HttpContext.Current);
		}

		// A request whose virtual paths map under the temp folder (Mono's SimpleWorkerRequest maps none outside a host).
		private class TempFolderRequest : System.Web.Hosting.SimpleWorkerRequest
		{
			public TempFolderRequest() : base("/", Path.GetTempPath(), "", "", new StringWriter()) { }
			public override string MapPath(string virtualPath) { return Path.Combine(Path.GetTempPath(), virtualPath.TrimStart('/')); }
		}

		private static StringWriter NewContext(string url, string query, IPrincipal user)
		{
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
			StringWriter output = new StringWriter();
			HttpContext.Current = new HttpContext(new HttpRequest("", url, query), new HttpResponse(output)) { User = user };
			return output;
		}

		[Fact]
		public void ShortcutIconIsTheItemIconWithTheOverlayOnTopAsPng()
		{
			NewContext("http://127.0.0.1/", "", new GenericPrincipal(new GenericIdentity("tester"), new string[0]));
			HttpContext.Current = new HttpContext(new TempFolderRequest());
			string overlayPath = HttpContext.Current.Server.MapPath("/Brareza/images/icn20Shortcut.gif");
			string iconPath = Path.Combine(Path.GetTempPath(), "nsui_icon.png");
			Directory.CreateDirectory(Path.GetDirectoryName(overlayPath));
			using (Bitmap icon = new Bitmap(16, 16))
			using (Bitmap overlay = new Bitmap(16, 16, PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(icon)) g.Clear(Color.Red);
				using (Graphics g = Graphics.FromImage(overlay)) { g.Clear(Color.Transparent); g.FillRectangle(Brushes.Blue, 0, 8, 8, 8); }
				icon.Save(iconPath, ImageFormat.Png);
				overlay.Save(overlayPath, ImageFormat.Png);
			}
			MethodInfo draw = typeof(GetIconHandler).GetMethod("DrawShortcut", BindingFlags.NonPublic | BindingFlags.Static);
			byte[] png = (byte[])draw.Invoke(null, new object[] { HttpContext.Current.Server, iconPath });

			Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new[] { png[0], png[1], png[2], png[3] });
			using (Bitmap result = new Bitmap(new MemoryStream(png)))
			{
				Assert.Equal(Color.Red.ToArgb(), result.GetPixel(12, 2).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(2, 12).ToArgb());
			}
		}

		[Fact]
		public void RequestCultureSetsTheThreadAndCultureContextAndAnUnknownOneFallsBackToEnUs()
		{
			CultureInfo before = Thread.CurrentThread.CurrentCulture;
			try
			{
				IPrincipal anonymous = new GenericPrincipal(new GenericIdentity(""), new string[0]);
				NewContext("http://127.0.0.1/Brareza/NS/access_denied.aspx", "culture=fr-FR", anonymous);
				TestApplication app = new TestApplication();
				Attach(app);
				app.PreRequestHandlerExecute();
				Assert.Equal("fr-FR", Thread.CurrentThread.CurrentCulture.Name);
				Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
				Assert.Equal("fr-FR", CultureContext.GetEffectiveCulture());

				NewContext("http://127.0.0.1/Brareza/NS/access_denied.aspx", "culture=xx-nowhere", anonymous);
				Attach(app);
				app.PreRequestHandlerExecute();
				Assert.Equal("en-US", Thread.CurrentThread.CurrentCulture.Name);

				// A later request of the same session without a culture keeps the one it chose.
				System.Web.SessionState.HttpSessionStateContainer session = new System.Web.SessionState.HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new System.Web.SessionState.SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, System.Web.SessionState.SessionStateMode.InProc, false);
				foreach (string query in new[] { "culture=fr-FR", "" })
				{
					NewContext("http://127.0.0.1/Brareza/NS/access_denied.aspx", query, anonymous);
					System.Web.SessionState.SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, session);
					Attach(app);
					app.PreRequestHandlerExecute();
				}
				Assert.Equal("fr-FR", Thread.CurrentThread.CurrentCulture.Name);
			}
			finally
			{
				CultureContext.FreeContextData();
				Thread.CurrentThread.CurrentCulture = before;
				Thread.CurrentThread.CurrentUICulture = before;
			}
		}

		[Fact]
		public void FormsUserWithoutTheSessionCookieGetsTheThreadsSecurityContext()
		{
			NewContext("http://127.0.0.1/Brareza/NS/default.aspx", "", new GenericPrincipal(new GenericIdentity("tester", "Forms"), new string[0]));
			TestApplication app = new TestApplication();
			Attach(app);
			try
			{
				typeof(BrarezaWebApplication).GetMethod("SetSecurityContextData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, new object[] { false });
				Assert.NotNull(Brareza.NS.Security.SecurityContextManager.GetRawContextData());
			}
			finally { Brareza.NS.Security.SecurityContextManager.FreeContextData(); }
		}

		[Fact]
		public void AggregateStatisticsChartCountsServersWithoutTheDatabase()
		{
			StringWriter output = NewContext("http://127.0.0.1/", "", new GenericPrincipal(new GenericIdentity("tester"), new string[0]));
			DefaultAggregateStatisticsControl control = new DefaultAggregateStatisticsControl();
			List<Guid> all = new List<Guid>();
			for (int i = 0; i < 10; i++) all.Add(Guid.NewGuid());
			control.AllServers = all;
			control.ServersWithService = all.GetRange(0, 6);
			new TestPage(control).ProcessRequest(HttpContext.Current);
			HttpContext.Current.Response.Flush();
			string html = output.ToString();

			// No site service controller: none installed, 6 pending, 4 without the service.
			Assert.Matches("PendingInstall</td><td>6<", html.Replace("\r", "").Replace("\n", "").Replace("\t", ""));
			Assert.Matches("NotInstalled</td><td>4<", html.Replace("\r", "").Replace("\n", "").Replace("\t", ""));
		}

		[Fact]
		public void PackageServerStatisticsKeepsItsTableMarkupOnPostBack()
		{
			// Both requests post back, as a first request's counts need the database; the first sets the markup as OnLoad does.
			string viewState = "", html = null;
			for (int request = 0; request < 2; request++)
			{
				StringWriter output = NewContext("http://127.0.0.1/", "__VIEWSTATE=" + HttpUtility.UrlEncode(viewState), new GenericPrincipal(new GenericIdentity("tester"), new string[0]));
				Brareza.NS.UI.SiteServer.PackageServer.PsAggregateStatisticsControl control = new Brareza.NS.UI.SiteServer.PackageServer.PsAggregateStatisticsControl { ServersWithService = new List<Guid>(), AllServers = new List<Guid>() };
				object part = control.GetType().GetField("_tablePart1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
				if (request == 0) control.Load += delegate { part.GetType().GetProperty("Text").SetValue(part, "<table id=\"stats\">", null); };
				new TestPage(control).ProcessRequest(HttpContext.Current);
				HttpContext.Current.Response.Flush();
				html = output.ToString();
				viewState = System.Text.RegularExpressions.Regex.Match(html, "__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
			}
			Assert.Contains("<table id=\"stats\">", html);
		}

		[Fact]
		public void BlockoutRunsDailyFromItsStartForItsDurationPastMidnight()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<blockout enabled=\"true\" startTime=\"22:00\" duration=\"180\"/>");
			MethodInfo get = typeof(BlockoutPeriodSerializer).GetMethod("GetTriggerForBlockoutNode", BindingFlags.NonPublic | BindingFlags.Static);
			Trigger trigger = (Trigger)get.Invoke(null, new object[] { doc.DocumentElement, TriggerTimeZoneSetting.UTC });

			ScheduledItemOccurrence[] runs = trigger.GetOccurrences(DateTime.Today, DateTime.Today.AddDays(2));
			Assert.Equal(2, runs.Length);
			Assert.Equal(DateTime.Today.AddHours(22), runs[0].StartTime);
			Assert.Equal(DateTime.Today.AddDays(1).AddHours(1), runs[0].EndTime);
		}

		private class NestedFormPage : Page
		{
			public readonly Brareza.NS.UI.Controls.PageGuidCtrl GuidCtrl = new Brareza.NS.UI.Controls.PageGuidCtrl();
			protected override void OnInit(EventArgs e) { base.OnInit(e); System.Web.UI.WebControls.Panel panel = new System.Web.UI.WebControls.Panel(); Controls.Add(panel); HtmlForm form = new HtmlForm(); panel.Controls.Add(form); form.Controls.Add(GuidCtrl); }
		}

		[Fact]
		public void PageGuidIsMadeWhenTheFormIsNotATopLevelControl()
		{
			StringWriter output = NewContext("http://127.0.0.1/", "", new GenericPrincipal(new GenericIdentity("tester"), new string[0]));
			NestedFormPage page = new NestedFormPage();
			page.ProcessRequest(HttpContext.Current);
			HttpContext.Current.Response.Flush();

			Assert.NotEqual(Guid.Empty, page.GuidCtrl.PageGuid);
			Assert.Contains("value=\"" + page.GuidCtrl.PageGuid + "\"", output.ToString());
		}

		[Fact]
		public void ApplyIsRaisedWithoutValidationWhenAutoValidateIsOff()
		{
			NewContext("http://127.0.0.1/", "", new GenericPrincipal(new GenericIdentity("tester"), new string[0]));
			Brareza.NS.UI.Controls.OKCancelStatus buttons = new Brareza.NS.UI.Controls.OKCancelStatus();
			new Page().Controls.Add(buttons);
			buttons.AutoValidate = false;
			bool applied = false;
			buttons.ClickApply += delegate { applied = true; };
			((IPostBackEventHandler)buttons).RaisePostBackEvent("ApplyClick");
			Assert.True(applied);
		}

		[Fact]
		public void HtmlViewShowsAParameterValueAsText()
		{
			Brareza.NS.StandardItems.Query.Report report = new Brareza.NS.StandardItems.Query.Report();
			report.Queries.CommonParameters.Add(new Brareza.NS.StandardItems.Query.TextParameter("Name", "", "<b>x</b>"));
			Brareza.NS.UI.Controls.ViewControls.HtmlViewCtrl view = new Brareza.NS.UI.Controls.ViewControls.HtmlViewCtrl();
			view.DataSource = report;
			view.View = new Brareza.NS.StandardItems.Query.HtmlView { Document = "<p>%Name%</p>" };
			StringWriter sw = new StringWriter();
			view.RenderControl(new HtmlTextWriter(sw));
			Assert.Contains("&lt;b&gt;x&lt;/b&gt;", sw.ToString());
		}

		[Fact]
		public void SpinnerKeepsItsValueWhenItsTextBoxIsNotPosted()
		{
			Brareza.NS.UI.Controls.SpinnerControl spinner = new Brareza.NS.UI.Controls.SpinnerControl();
			spinner.Value = 5;
			Assert.False(spinner.LoadPostData("spinner", new System.Collections.Specialized.NameValueCollection()));
			Assert.Equal(5, spinner.Value);
		}

		[Fact]
		public void RemovingATabBeforeTheSelectedOneKeepsThatTabSelected()
		{
			Brareza.NS.UI.Controls.TabStripCtrl strip = new Brareza.NS.UI.Controls.TabStripCtrl();
			strip.Tabs.Add(new Brareza.NS.UI.Controls.Tab("a"));
			strip.Tabs.Add(new Brareza.NS.UI.Controls.Tab("b"));
			strip.Tabs.Add(new Brareza.NS.UI.Controls.Tab("c"));
			strip.SelectedTabIndex = 2;
			strip.Tabs.RemoveAt(0);
			Assert.Equal("c", ((Brareza.NS.UI.Controls.Tab)strip.Tabs[strip.SelectedTabIndex]).ID);
		}

		[Fact]
		public void ScheduleScriptEscapesApostrophesOneLetterApart()
		{
			Assert.Equal("a\\'b\\'c", new Brareza.NS.UI.Controls.SchedulingControl().EscapeForJavaScript("a'b'c"));
		}

		[Fact]
		public void CommandButtonStatusHiddenInputTagIsClosed()
		{
			StringWriter output = NewContext("http://127.0.0.1/", "", new GenericPrincipal(new GenericIdentity("tester"), new string[0]));
			new TestPage(new CommandButtonStatusCtrl()).ProcessRequest(HttpContext.Current);
			HttpContext.Current.Response.Flush();
			Assert.Matches("name=\"CommandButtonStatusCtrl_ConfigXml\" type=\"hidden\" value=\"[^\"]*\"></input>", output.ToString());
		}

		[Fact]
		public void CommandButtonClientScriptSurvivesTheHiddenFieldRoundTrip()
		{
			CommandButtonStatusCtrl sent = new CommandButtonStatusCtrl { CommandButtonsList = new System.Collections.ArrayList { new CommandButton { Name = "Run", clientScriptFunction = "confirmRun()" } } };
			string xml = (string)typeof(CommandButtonStatusCtrl).GetMethod("toCommandButtonsListXml", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sent, null);
			CommandButtonStatusCtrl posted = new CommandButtonStatusCtrl();
			typeof(CommandButtonStatusCtrl).GetMethod("fromCommandButtonsListXml", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(posted, new object[] { xml });
			Assert.Equal("confirmRun()", ((CommandButton)posted.CommandButtonsList[0]).clientScriptFunction);
		}

		[Fact]
		public void BlockoutWindowAddedInCodeWithEqualStartAndEndIsSerializedAsAFullDay()
		{
			NewContext("http://127.0.0.1/", "", new GenericPrincipal(new GenericIdentity("tester"), new string[0]));
			DownloadBlockoutControl control = new DownloadBlockoutControl();
			control.DownloadBlockoutWindows.Add(new DownloadBlockoutWindow { StartHour = 22, EndHour = 22, EndMinute = 0 });
			XmlNodeList triggers = control.ToXml().GetElementsByTagName("trigger");
			Assert.Equal(1, triggers.Count);
			Assert.Equal(TimeSpan.FromDays(1), TimeSpan.Parse(((XmlElement)triggers[0]).GetAttribute("duration")));
		}

		[Fact]
		public void GridCtrlForwardsItemDataBoundToItsSubscribers()
		{
			NewContext("http://127.0.0.1/", "", new GenericPrincipal(new GenericIdentity("tester"), new string[0]));
			GridCtrl grid = new GridCtrl();
			new TestPage(grid).ProcessRequest(HttpContext.Current);
			int bound = 0;
			grid.ItemDataBound += delegate { bound++; };
			System.Data.DataTable table = new System.Data.DataTable();
			table.Columns.Add("Name");
			table.Rows.Add("a");
			table.Rows.Add("b");
			grid.DataSource = table;
			grid.DataBind();
			Assert.Equal(2, bound);
		}

		[Fact]
		public void GridPropertySetBeforeInitAsMarkupDoesIsKept()
		{
			NewContext("http://127.0.0.1/", "", new GenericPrincipal(new GenericIdentity("tester"), new string[0]));
			GridCtrl grid = new GridCtrl { ShowFooter = true };
			new TestPage(grid).ProcessRequest(HttpContext.Current);
			Assert.True(grid.ShowFooter);
		}

		[Fact]
		public void SelectingANodeBeneathANodeStyleSelectsIt()
		{
#pragma warning disable 618
			TreeViewCtrlProxy proxy = new TreeViewCtrlProxy();
#pragma warning restore 618
			proxy.Xml = "<tree><node guid=\"a\"><nodestyle><node guid=\"b\"/></nodestyle></node></tree>";
			proxy.SelectedNode = "b";
			Assert.Equal("b", proxy.SelectedNode);
		}

		[Fact]
		public void RoleManagerFilterReloadedWithATreeItDidNotCreateNoLongerOwnsATree()
		{
			Brareza.NS.UI.Security.StandardRoleManagerFilter filter = new Brareza.NS.UI.Security.StandardRoleManagerFilter();
			MethodInfo fromXml = typeof(Brareza.NS.UI.Security.StandardRoleManagerFilter).GetMethod("OnFromXml", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(XmlNode) }, null);
			FieldInfo treeCreated = typeof(Brareza.NS.UI.Security.StandardRoleManagerFilter).GetField("treeCreated", BindingFlags.NonPublic | BindingFlags.Instance);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<item><treeGuid Created=\"True\">" + Guid.NewGuid() + "</treeGuid><rootFolders/></item>");
			fromXml.Invoke(filter, new object[] { doc.DocumentElement });
			Assert.True((bool)treeCreated.GetValue(filter));

			doc.LoadXml("<item><treeGuid Created=\"False\">" + Guid.NewGuid() + "</treeGuid><rootFolders/></item>");
			fromXml.Invoke(filter, new object[] { doc.DocumentElement });
			Assert.False((bool)treeCreated.GetValue(filter));
		}
	}
}
