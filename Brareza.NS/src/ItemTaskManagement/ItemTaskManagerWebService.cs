/*
 * Exposes two SOAP operations over item tasks: one reports a task's current state as an indented
 * XML string, and one stops a task. Both parse the task id as a Guid and delegate to
 * ItemTaskManager. Any exception, including a malformed id, is handed to
 * BrireRenSoapException.Throw with the code GeneralFailure, the exception message and the request
 * URL. Session state is enabled on both methods.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.Diagnostics;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using System.IO;

namespace Brareza.NS.ItemTaskManagement
{
	[WebService(Namespace = "http://www.vendor.example/XmlWebServices", Description="Item Task Manager Web Service")]
	[Guid("3fa3a2af-ed64-4b54-8210-4820ba35a88f")]
	public class ItemTaskManagerWebService : WebService
	{
		[WebMethod(EnableSession=true)]
		public string GetItemTaskState(string taskId)
		{
			// The XML is built in an in-memory StringWriter, and the method returns its text,
			// which holds a single itemTaskState element when every step succeeds.
			StringWriter     content = new StringWriter();
			XmlTextWriter    doc = new XmlTextWriter(content);

			doc.Formatting = Formatting.Indented;
			try
			{
				// The Guid constructor throws FormatException for a malformed id, and the catch
				// below reports it like any other failure.
				Guid		itemTaskGuid =  new Guid(taskId);
				IItem		item = Item.GetItem(itemTaskGuid);
				if (item == null)
				{
					throw new BrireRenItemNotFoundException(string.Format("{0} is an unknown ItemTask", taskId));
				}
				// A missing item and a task with no state give the same not-found message, so the
				// caller cannot tell the two cases apart.
				ItemTaskState state = ItemTaskManager.GetItemTaskState(itemTaskGuid);
				if (state == null)
				{
					throw new BrireRenItemNotFoundException(string.Format("{0} is an unknown ItemTask", taskId));
				}
				doc.WriteStartElement("itemTaskState");
				doc.WriteAttributeString("itemTaskGuid",state.ItemTaskGuid.ToString());
				doc.WriteAttributeString("itemTaskStateGuid",state.ItemTaskStateGuid.ToString());
				doc.WriteElementString("name",item.Name);
				// Status is written twice, as its numeric enum value and as its enum name, so
				// clients can use either form.
				doc.WriteElementString("status",((int)state.Status).ToString());
				doc.WriteElementString("statusDescription",state.Status.ToString());
				if (state.Exception != null)
				{
					doc.WriteStartElement("exception");
					doc.WriteElementString("message",state.Exception.Message);
					doc.WriteElementString("helpLink",state.Exception.HelpLink);
					doc.WriteElementString("stackTrace",state.Exception.StackTrace);
					doc.WriteEndElement();
				}
				if (state.Progress != null)
				{
					doc.WriteStartElement("progress");
					doc.WriteElementString("name",state.Progress.Name);
					doc.WriteElementString("percentCompleted",state.Progress.PercentCompleted.ToString());
					doc.WriteElementString("statusMessage",state.Progress.StatusMessage);
					doc.WriteEndElement();
				}
				// DateTime.MinValue is the value ItemTaskState uses for an unset time, so times
				// that were never set are left out instead of written.
				if (state.StartTime != DateTime.MinValue)
				{
					// The "g" format is the general short date and time pattern of the server's
					// current culture.
					doc.WriteElementString("startTime",state.StartTime.ToString("g"));
				}
				if (state.EndTime != DateTime.MinValue)
				{
					doc.WriteElementString("endTime",state.EndTime.ToString("g"));
				}
				// The result element is always present, and its text is empty when the task has no
				// result.
				doc.WriteElementString("result",(state.Result == null ? string.Empty : state.Result.ToString()));
				doc.WriteEndElement();
			}
			catch (Exception e)
			{
				BrireRenSoapException.Throw("GeneralFailure",e.Message,Context.Request.Url.AbsoluteUri,e);
			}
			return content.ToString();
		}
		
		[WebMethod(EnableSession=true)]
		public bool StopItemTask(string taskId)
		{
			// The method returns true only when Stop completes without throwing.
			bool	success = false;
			try
			{
				ItemTaskManager.Stop(new Guid(taskId));
				success = true;
			}
			catch (Exception e)
			{
				BrireRenSoapException.Throw("GeneralFailure",e.Message,Context.Request.Url.AbsoluteUri,e);
			}
			return success;
		}
		
    }
}
