using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Brareza.WebControls;
using Brareza.WebControls.DataProviders;
using Brareza.WebControls.Secure;
using Xunit;

namespace Brareza.Tests
{
    public class WebControlsTests
    {
        private class TestPage : Page
        {
            private readonly Control control;
            public TestPage(Control control) { this.control = control; }
            protected override void OnInit(EventArgs e) { base.OnInit(e); HtmlForm form = new HtmlForm(); Controls.Add(form); form.Controls.Add(control); }
        }

        /// <summary>Runs a page holding the control through the ASP.NET page cycle and answers its HTML.</summary>
        private static string RenderInPage(Control control, StringWriter output)
        {
            new TestPage(control).ProcessRequest(HttpContext.Current);
            HttpContext.Current.Response.Flush();
            return output.ToString();
        }

        private static string Render(Control control)
        {
            StringWriter sw = new StringWriter();
            control.RenderControl(new HtmlTextWriter(sw));
            return sw.ToString();
        }

        [Fact]
        public void SecureLabelEscapesItsTextButKeepsUnderlines()
        {
            LabelControl label = new LabelControl();
            label.Text = "<script>x</script> & <u>H</u>elp";
            string html = Render(label);
            Assert.Contains("&lt;script&gt;x&lt;/script&gt; &amp; <u>H</u>elp", html);
            Assert.Equal("<script>x</script> & <u>H</u>elp", label.Text);
        }

        [Fact]
        public void GridControlRendersTheRowsOfItsProvider()
        {
            StringWriter output = TestWebContext.Start("http://127.0.0.1/", "");
            try
            {
                DataTable table = new DataTable("Items");
                table.Columns.Add("Guid");
                table.Columns.Add("Name");
                table.Rows.Add("1", "First <row>");
                table.Rows.Add("2", "Second row");
                SimpleGridProvider provider = new SimpleGridProvider();
                provider.DataSet.Tables.Add(table);

                GridControl grid = new GridControl();
                grid.DataProvider = provider;
                GridControlColumn column = new GridControlColumn();
                column.DataField = "Name";
                column.HeadingText = "Name";
                grid.GridControlColumns.Add(column);
                grid.DataBind();
                string html = RenderInPage(grid, output);
                Assert.Contains("First &lt;row&gt;", html);
                Assert.Contains("Second row", html);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        private class ItemsProvider : ISimpleGridProvider, ISimpleGridDataProvider
        {
            public ISimpleGridDataProvider DataProvider { get { return this; } }
            public void OnBeforeGetData(SimpleGridControlOptions options, SimpleGridCallbackEventArgs args) { }
            public Type KeyType = typeof(string);
            public string GetDataKeyField() { return "Guid"; }
            public DataTable GetData(SimpleGridControlOptions options)
            {
                DataTable table = new DataTable();
                table.Columns.Add("Guid", KeyType);
                table.Columns.Add("Name");
                table.Rows.Add("1", "Beta");
                table.Rows.Add("2", "Alpha");
                return table;
            }
        }

        /// <summary>A POST of the grid's options XML to the handler.</summary>
        private class PostRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;
            public PostRequest(string xml, TextWriter output) : this(xml, "", output) { }
            public PostRequest(string xml, string query, TextWriter output) : base("/", AppDomain.CurrentDomain.BaseDirectory, "SimpleGridCallbackHandler.axd", query, output) { body = Encoding.UTF8.GetBytes(xml); }
            public override string GetHttpVerbName() { return "POST"; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderContentLength ? body.Length.ToString() : index == HeaderContentType ? "text/xml" : base.GetKnownRequestHeader(index);
            }
        }

        [Fact]
        public void SimpleGridCallbackHandlerAnswersWithTheSortedRowsOfTheSessionProvider()
        {
            TestWebContext.Start("http://127.0.0.1/", "");
            StringWriter output = new StringWriter();
            HttpContext context = new HttpContext(new PostRequest("<gridOptions><options maxRows=\"50\" sortColumn=\"Name\" sortAscending=\"Ascending\" filter=\"\" groupBy=\"-1\" sessionId=\"s1\">"
                + "<columns><column name=\"Name\" dataColumn=\"Name\" template=\"\" width=\"100\" visible=\"True\" render=\"True\" allowGroup=\"False\" /></columns>"
                + "<columnOrder><column name=\"Name\" /></columnOrder></options><control id=\"grid1\" /><selectedItems /></gridOptions>", output));
            SessionStateUtility.AddHttpSessionStateToContext(context, SessionStateUtility.GetHttpSessionStateFromContext(HttpContext.Current));
            HttpContext.Current = context;
            try
            {
                context.Session["s1.Provider"] = new ItemsProvider();
                new SimpleGridCallbackHandler().ProcessRequest(context);
                context.Response.Flush();
                string answer = output.ToString();
                Assert.Contains("result=\"success\"", answer);
                Assert.True(answer.IndexOf("Alpha") > 0 && answer.IndexOf("Alpha") < answer.IndexOf("Beta"), answer);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>Posts the grid's options (sorted by Name, no grouping) to the handler and answers its reply.</summary>
        private static string RunGridCallback(string maxRows, string query, ItemsProvider provider)
        {
            TestWebContext.Start("http://127.0.0.1/", "");
            StringWriter output = new StringWriter();
            HttpContext context = new HttpContext(new PostRequest("<gridOptions><options maxRows=\"" + maxRows + "\" sortColumn=\"Name\" sortAscending=\"Ascending\" filter=\"\" groupBy=\"-1\" sessionId=\"s1\">"
                + "<columns><column name=\"Name\" dataColumn=\"Name\" template=\"\" width=\"100\" visible=\"True\" render=\"True\" allowGroup=\"False\" /></columns>"
                + "<columnOrder><column name=\"Name\" /></columnOrder></options><control id=\"grid1\" /><selectedItems /></gridOptions>", query, output));
            SessionStateUtility.AddHttpSessionStateToContext(context, SessionStateUtility.GetHttpSessionStateFromContext(HttpContext.Current));
            HttpContext.Current = context;
            try
            {
                context.Session["s1.Provider"] = provider;
                new SimpleGridCallbackHandler().ProcessRequest(context);
                context.Response.Flush();
                return output.ToString();
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void SimpleGridCallbackWithoutPagingAnswersAllRowsInOnePage()
        {
            System.Threading.Tasks.Task<string> run = System.Threading.Tasks.Task.Run(() => RunGridCallback("0", "", new ItemsProvider()));
            Assert.True(run.Wait(5000), "the callback did not end");
            Assert.Contains("result=\"success\"", run.Result);
            Assert.Contains("Alpha", run.Result);
            Assert.Contains("Beta", run.Result);
        }

        [Fact]
        public void SimpleGridRangeSelectionAnswersIntegerKeys()
        {
            ItemsProvider provider = new ItemsProvider();
            provider.KeyType = typeof(int);
            string answer = RunGridCallback("50", "GetDataKeyFieldValuesForRange=1&StartGroup=0&StartItem=0&EndGroup=0&EndItem=1", provider);
            Assert.Contains("<g id=\"0\">0~|~2~+~1~|~1</g>", answer);
        }

        [Fact]
        public void SimpleGridLoadingMaskRendersInsideTheDomContainer()
        {
            StringWriter output = TestWebContext.Start("http://127.0.0.1/", "");
            try
            {
                SimpleGridControl grid = new SimpleGridControl();
                grid.ID = "g1";
                grid.Provider = new ItemsProvider();
                string html = RenderInPage(grid, output);
                // The loading div, the mask, Dom and Outer close in turn after the mask's text.
                Assert.Contains("<span>loading</span></div></div></div></div>", html);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void SearchSelectItemsWithAnAmpersandGiveWellFormedXml()
        {
            SearchSelectControl control = new SearchSelectControl();
            control.Add("Tom & Jerry", "a&b");
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.LoadXml(control.GetItemXmlString(string.Empty));
            Assert.Equal("Tom & Jerry", xml.DocumentElement.FirstChild.Attributes["text"].Value);
            Assert.Equal("a&b", xml.DocumentElement.FirstChild.Attributes["value"].Value);
        }

        [Fact]
        public void ControlsRenderForARequestWithoutUserAgent()
        {
            foreach (Control control in new Control[] { new PolicyScheduleControl(), new SearchSelectControl() })
            {
                StringWriter output = TestWebContext.Start("http://127.0.0.1/", "");
                try
                {
                    control.ID = "c1";
                    Assert.Contains("c1", RenderInPage(control, output));
                }
                finally
                {
                    HttpContext.Current = null;
                }
            }
        }

        [Fact]
        public void BreadCrumbRendersItsRightSideControls()
        {
            StringWriter output = TestWebContext.Start("http://127.0.0.1/", "");
            try
            {
                BreadCrumbControl crumbs = new BreadCrumbControl();
                crumbs.RightControlCollection.Add(new LiteralControl("right side"));
                Assert.Contains("right side", RenderInPage(crumbs, output));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ButtonClickRunsEveryHandler()
        {
            ButtonState button = new ButtonState();
            int runs = 0;
            button.Click += delegate { runs++; };
            button.Click += delegate { runs += 10; };
            button.RaiseClick();
            Assert.Equal(11, runs);
        }

        [Fact]
        public void CustomSelectorAddKeepsAnEmptyNameAndANameWithAComma()
        {
            CustomSelectorControl selector = new CustomSelectorControl();
            System.Reflection.MethodInfo callback = typeof(CustomSelectorControl).GetMethod("picklist_GridBeforeCallback", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            callback.Invoke(selector, new object[] { new GridControlCallbackEventArgs("addItems" + ComponentArt.Web.UI.CallBackEventArgs.ParameterSeparator + "g1#~#") });
            callback.Invoke(selector, new object[] { new GridControlCallbackEventArgs("addItems" + ComponentArt.Web.UI.CallBackEventArgs.ParameterSeparator + "g2#~#Smith, John") });
            Assert.Equal("", selector.SelectedItems.Rows.Find("g1")["Name"]);
            Assert.Equal("Smith, John", selector.SelectedItems.Rows.Find("g2")["Name"]);
        }

        [Fact]
        public void GridServerTemplatesEnumerateAndClearTheGridsTemplates()
        {
            GridControl grid = new GridControl();
            grid.GridControlServerTemplates.Add(new GridControlServerTemplate());
            int seen = 0;
            foreach (GridControlServerTemplate template in grid.GridControlServerTemplates)
                seen++;
            Assert.Equal(1, seen);
            grid.GridControlServerTemplates.Clear();
            Assert.Empty(grid.ServerTemplates);
        }
    }
}
