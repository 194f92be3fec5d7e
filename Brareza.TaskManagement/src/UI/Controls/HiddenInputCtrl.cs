using System;
using System.Collections.Specialized;
using System.Web.UI;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// A hidden input whose value client script sets; a postback aimed at it raises PostBack.
	/// </summary>
	public class HiddenInputCtrl : Control, IPostBackDataHandler, IPostBackEventHandler
	{
		public event EventHandler PostBack;

		public string Value
		{
			get { return (string)ViewState["Value"]; }
			set { ViewState["Value"] = value; }
		}

		/// <summary>
		/// When set, the value is not written back to the page, so each postback carries only what script set.
		/// </summary>
		public bool ClearBeforeRender
		{
			get { return ViewState["ClearBeforeRender"] != null && (bool)ViewState["ClearBeforeRender"]; }
			set { ViewState["ClearBeforeRender"] = value; }
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Page.RegisterRequiresPostBack(this);
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			Value = postCollection[postDataKey];
			return false;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			EventHandler handler = PostBack;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, ClearBeforeRender ? string.Empty : Value ?? string.Empty);
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
		}
	}
}
