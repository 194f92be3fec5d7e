using System;
using System.IO;
using System.Web;
using Brareza.TaskManagement.Web;
using Xunit;

namespace Brareza.Tests
{
    public class TaskManagementWebTests
    {
        // The console page base opens a database context on Init; the test page skips it and runs Page_Load.
        private class TaskAccessPage : TaskAccess
        {
            protected override void OnInit(EventArgs e) { }
            protected override void OnLoad(EventArgs e) { Page_Load(this, e); }
        }

        private class SessionItemPage : SessionItem
        {
            protected override void OnLoad(EventArgs e) { Page_Load(this, e); }
        }

        private static string Run(System.Web.UI.Page page, string file, string query, out HttpContext context)
        {
            StringWriter output = TestWebContext.Start("http://127.0.0.1/Brareza/TaskManagement/" + file, query);
            context = HttpContext.Current;
            try
            {
                page.ProcessRequest(context);
                context.Response.Flush();
                return output.ToString();
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void TaskAccessAnswersAnUnknownRequestOrAMissingTaskWithAFailure()
        {
            HttpContext context;
            string usage = Run(new TaskAccessPage(), "TaskAccess.aspx", "taskAccessRequestType=deleteEverything", out context);
            Assert.StartsWith("<response result=\"failure\" >", usage);
            Assert.Contains("A valid requestType was not found", usage);

            string missing = Run(new TaskAccessPage(), "TaskAccess.aspx", "taskAccessRequestType=getTaskInfo", out context);
            Assert.StartsWith("<response result=\"failure\" ><![CDATA[An exception occurred while attempting to access the task.", missing);
        }

        [Fact]
        public void WebServiceGivesTheVersionOfItsAssembly()
        {
            Assert.Equal(typeof(TaskManagementWebService).Assembly.GetName().Version.ToString(), new TaskManagementWebService().GetVersion());
        }

        [Fact]
        public void SessionItemCopiesQueryValuesIntoTheSession()
        {
            HttpContext context;
            string answer = Run(new SessionItemPage(), "SessionItem.aspx", "folder=abc&task=null", out context);
            Assert.Equal("<response result=\"success\"/>", answer);
            Assert.Equal("abc", context.Session["folder"]);
            Assert.Null(context.Session["task"]);
        }
    }
}
