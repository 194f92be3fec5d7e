/*
 * Serves an XML endpoint whose action is chosen by taskAccessRequestType. Each parameter is read
 * from the query string first and then from the form. Every action wraps the string from the
 * TaskManagement library's TaskAccess class in a response element with result="success". An
 * unknown or missing request type returns usage text with result="failure". Page_Load builds the
 * whole reply as one string. Any exception is logged and turned into a failure reply, and the
 * buffer is then written and the response ended.
 */
using System;

using Brareza.NS.Security.Constructs;

namespace Brareza.TaskManagement.Web
{
	[System.Runtime.InteropServices.Guid("0856ecbe-839b-42d0-ae7f-7e380569697c")]
	public class TaskAccess : Brareza.NS.UI.BrarezaPage
	{
		/// <summary>
		/// The query string wins over the form when both carry the name. Missing values come back
		/// as string.Empty, never null, so callers compare with string.Empty.
		/// </summary>
		protected string GetParameter(string name)
		{
			if (Request.QueryString[name] != null)
				return Request.QueryString[name];
			if (Request.Form[name] != null)
				return Request.Form[name];
			return string.Empty;
		}

		protected string GetTaskTree()
		{
			// Only rootFolder and filterClassGuid get defaults. A malformed non-empty value makes
			// the Guid constructor below throw, and Page_Load turns that into a failure reply.
			string rootFolder = GetParameter("taskAccessRootFolder");
			string filterClassGuid = GetParameter("taskAccessFilterClassGuid");
			string filterSpecificClass = GetParameter("taskAccessFilterSpecificClass");
			if (string.Empty == rootFolder)
				rootFolder = "297171fd-395f-41d8-a482-ea4271bc9572"; // tasks folder
			if (string.Empty == filterClassGuid)
				filterClassGuid = "23502311-8884-4c4f-b768-f2112d0c0748"; // base task
			// Specific-class filtering is on only for a case-insensitive "true". For example,
			// "TRUE" gives true, while "yes" or an omitted value gives false.
			return "<response result=\"success\" >" +
				Brareza.TaskManagement.TaskAccess.GetTaskTree(new Guid(rootFolder), new Guid(filterClassGuid), (0 == string.Compare(filterSpecificClass,"true",true)) ) +
				"</response>";
		}

		protected string GetTaskInfo()
		{
			// An empty or malformed guid throws a FormatException here, which Page_Load reports as
			// a failure reply.
			Guid taskGuid = new Guid(GetParameter("taskAccessTaskGuid"));

			return "<response result=\"success\" >" + Brareza.TaskManagement.TaskAccess.GetTaskInfo(taskGuid) + "</response>";
		}

		protected string StartTask()
		{
			Guid taskGuid = new Guid(GetParameter("taskAccessTaskGuid"));
			string instanceName = GetParameter("taskAccessInstancename");

			// Request.Params is passed whole, so the task's input parameters travel as extra
			// name/value pairs next to the taskAccess* ones.
			return "<response result=\"success\" >" + Brareza.TaskManagement.TaskAccess.StartTask(taskGuid,instanceName,Request.Params) + "</response>";
		}

		protected string GetVersion()
		{
			return "<response result=\"success\" >" + Brareza.TaskManagement.TaskAccess.GetVersion() + "</response>";
		}

		/// <summary>
		/// Returned for every unrecognized request type, including an empty one. The whole text
		/// sits in a CDATA section, so its sample markup is not parsed as XML.
		/// </summary>
		protected string GetUsage()
		{
			return "<response result=\"failure\" >\n<![CDATA[A valid requestType was not found\n\nThere are four different ways to call this page, they are listed below.\n\nUsage 1 (Get information about a task):\n  TaskAccess.aspx?taskAccessRequestType=getTaskInfo&taskAccessTaskGuid={00000000-0000-0000-0000-000000000000}\n    taskAccessTaskGuid - The guid of the task you want the information about.\n\nResult 1:\n  <response result=\"success\" >\n    <result>\n      <taskProperties name=\"????\" description=\"?????????\" >\n      <inputParameters>\n        <input name=\"????\" description=\"????????\" type=\"???\" typeAssembly=\"??????????\" >\n        ...\n      </inputParameters>\n      <outputParameters>\n        <output name=\"????\" description=\"????????\" type=\"???\" typeAssembly=\"??????????\" >\n        ...\n      </outputParameters>\n    </result>\n  </response>\n\n\nUsage 2 (Start a task):\n  TaskAccess.aspx?taskAccessRequestType=startTask&taskAccessTaskGuid={00000000-0000-0000-0000-000000000000}&taskAccessInstancename=????&param=?????&...    taskAccessTaskGuid - The guid of the task you want to execute.\n    taskAccessInstancename - The name to give the Task Instance being created (not the name of the Task).\n    Input Parameters are then passed in as name value pairs.\n      Basic types can be passed in plain text as follows\n        string=mystring\n        int=2\n        date=2005-12-02T13:01:01.0000000-07:00\n        bool=true\n        guid=16f6195b-597a-47d9-b2c3-4cbb22816b1f\n        guidCollection=16f6195b-597a-47d9-b2c3-4cbb22816b1f,6ff6bb79-2c99-4ae3-9d65-d56b036e04aa,...\n\n      Any other types must be passed in xml serialized format.\n\nResult 2:\n  <response result=\"success\" >\n    <result>\n      <taskExecution executionInstanceGuid=\"{00000000-0000-0000-0000-000000000000}\"\n    </result>\n  </response>\n\n\nUsage 3 (Get an XML tree of all tasks):\n  TaskAccess.aspx?taskAccessRequestType=getTaskTree&taskAccessRootFolder={00000000-0000-0000-0000-000000000000}&taskAccessFilterClassGuid={00000000-0000-0000-0000-000000000000}&taskAccessFilterSpecificClass=true|false\n    taskAccessRootFolder - (optional) The guid of the folder where you want the tree to start.  If this parameter is ommitted then the root of the Tasks tree ({297171fd-395f-41d8-a482-ea4271bc9572}) is assumed. \n    taskAccessFilterClassGuid - (optional) The guid of the class you are looking for.  If this parameter is ommitted then the BaseTask guid ({23502311-8884-4c4f-b768-f2112d0c0748}) is assumed. \n    taskAccessFilterSpecificClass - (optional) This parameter indicates whether you want only the class specified (true) or if sub-classes should also be included (false).  If this parameter is ommitted or a value other than \"true\" or \"false\" is specified then \"false\" is assumed.\n\nResult 3 (all leaves of the returned tree are items of the class specified, no empty branches will be returned.):\n  <response result=\"success\" >\n    <itemTree>\n      <item guid=\"00000000-0000-0000-0000-000000000000\" name=\"????\" imgUrl=\"????\"\n        <item guid=\"00000000-0000-0000-0000-000000000000\" name=\"????\" imgUrl=\"????\"\n        ...\n      </item>\n      ...\n    </itemTree>\n  </response>\n\n\nUsage 4 (Get the version of TaskAccess):\n  TaskAccess.aspx?taskAccessRequestType=getVersion\n\nResult 4:\n  <response result=\"success\" >\n    <version>X.X</version>\n  </response>\n\nNotes 4:\n  The major version will change if there are any changes that will break the current method of calling the page.\n  The minor version will change if there is additional functionality added.\n]]></response>";
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// Starts empty, so if an exception were thrown without reaching the catch, an empty
			// body would be written.
			string buffer = string.Empty;
			try
			{
				// Buffering holds the output until Response.End, so headers set here still apply.
				Response.Buffer = true;
				Response.ContentType = "text/xml";
				Response.Cache.SetNoServerCaching();
				Response.CacheControl = "no-cache";
				Response.AddHeader ("pragma", "no-cache");
				Response.Expires = -1;

				string requestType = GetParameter("taskAccessRequestType");
				if ( 0 == String.Compare("getTaskTree",requestType,true) )
					buffer = GetTaskTree();
				else if ( 0 == String.Compare("getTaskInfo",requestType,true) )
					buffer = GetTaskInfo();
				else if ( 0 == String.Compare("startTask",requestType,true) )
					buffer = StartTask();
				else if ( 0 == String.Compare("getVersion",requestType,true) )
					buffer = GetVersion();
				else
					buffer = GetUsage();
			}
			catch (Exception ex)
			{
				// ex.ToString() includes the exception type, message and stack trace. All of it is
				// sent to the client inside CDATA and also logged.
				string failureDetail = "An exception occurred while attempting to access the task.  Error: " + ex.ToString();
				NS.Logging.EventLog.ReportException("An exception occurred while attempting to access the task", ex);
				buffer = "<response result=\"failure\" ><![CDATA[" + failureDetail + "]]></response>";
			}
			// Write and End sit outside the try, so the ThreadAbortException that Response.End
			// raises is not caught and rewritten as a failure reply.
			Response.Write(buffer);
			Response.End();
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit, matching the designer's pattern.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
	}
}
