/*
 * Renders three message boxes, errors then warnings then statuses, from string collections that
 * page code fills before rendering. Render wraps the output in the control's own tag, emits a
 * script include, and then writes one div per category. Every div is written even when its
 * collection is empty, hidden with display none. The div and its list carry ids built from
 * ClientID and the category name.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls
{
	[Designer("Brareza.VSIntegration.Design.MessagePanelDesigner, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f")]
	public class MessagePanel : WebControl
	{
		private bool _clientInterface = false;
		/// <summary>
		/// The collections are created once per instance and exposed through getters only. Callers
		/// add to them, and they are not kept in view state.
		/// </summary>
		private StringCollection _statusMessages = new StringCollection();
		private StringCollection _warningMessages = new StringCollection();
		private StringCollection _errorMessages = new StringCollection();

		public MessagePanel() {}

		protected override void Render(HtmlTextWriter writer)
		{
			RenderBeginTag(writer);

			RenderMessages(writer);

			RenderEndTag(writer);
		}


		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public StringCollection StatusMessages
		{
			get
			{
				return _statusMessages;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public StringCollection WarningMessages
		{
			get
			{
				return _warningMessages;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public StringCollection ErrorMessages
		{
			get
			{
				return _errorMessages;
			}
		}

		[Browsable(true)]
		public bool clientInterface
		{
			get { return _clientInterface; }
			set { _clientInterface = value; }
		}

		private void WriteMessageList(HtmlTextWriter writer, StringCollection messages, string messageClass, string singleMessageClass)
		{
			// Each item's class depends on the list size. A single message gets the single-message
			// class, such as errOne, while two or more all get the plain class, such as err. Text
			// is HTML-encoded.
			if ( messages.Count == 0 )
				return;

			foreach ( String s in messages )
			{
				if ( messages.Count == 1 )
				{
					writer.AddAttribute( HtmlTextWriterAttribute.Class, singleMessageClass );
				}
				else
				{
					writer.AddAttribute( HtmlTextWriterAttribute.Class, messageClass );
				}
				writer.RenderBeginTag( HtmlTextWriterTag.Li );
				writer.WriteEncodedText( s );
				writer.WriteLine();
				writer.RenderEndTag();
			}
		}

		/// <summary>
		/// The order of these calls sets the order of the boxes in the page. The type names must
		/// match the cases in WriteMessages to get an icon and a list id.
		/// </summary>
		protected virtual void RenderMessages(HtmlTextWriter writer)
		{
			WriteScriptBlock(writer);
			WriteMessages( writer, "Error", this.ErrorMessages, "err", "errOne" );
			WriteMessages( writer, "Warning", this.WarningMessages, "warn", "warnOne" );
			WriteMessages( writer, "Status", this.StatusMessages, "status", "statusOne" );
		}

		protected void WriteMessages(HtmlTextWriter writer, string type, StringCollection messages, string messageClass, string singleMessageClass)
		{
			string displayStyle = "DISPLAY: block; Width: 99%";
			string messageId = "";

			// An empty category still renders its full frame, only hidden, so its elements exist
			// in the page.
			if ( messages.Count == 0 )
			{
				displayStyle = "Display: none; Width: 99%";
			}
			// For ClientID Panel1 and type Error this yields the id Panel1_divError, and the list
			// below gets Panel1_divErrorMsg.
			writer.AddAttribute(HtmlTextWriterAttribute.Id, string.Format("{0}_div{1}", this.ClientID, type));
			writer.AddAttribute(HtmlTextWriterAttribute.Class, string.Format("frame{0}Message", type));
			writer.AddAttribute(HtmlTextWriterAttribute.Style, displayStyle);
			writer.RenderBeginTag( HtmlTextWriterTag.Div );

			writer.AddAttribute( HtmlTextWriterAttribute.Cellspacing, "0" );
			writer.AddAttribute( HtmlTextWriterAttribute.Cellpadding, "0" );
			writer.RenderBeginTag( HtmlTextWriterTag.Table );

			writer.RenderBeginTag( HtmlTextWriterTag.Tr );

			writer.AddAttribute( HtmlTextWriterAttribute.Width, "1%" );
			writer.RenderBeginTag( HtmlTextWriterTag.Td );
			writer.AddAttribute( HtmlTextWriterAttribute.Valign, "top" );
			string imageUrl = null;
			// A type other than the three listed leaves imageUrl null and messageId empty.
			switch ( type ) {
				case "Status":
					imageUrl = "/Brareza/images/icn20Info.gif";
					messageId = string.Format("{0}_div{1}Msg", this.ClientID, type);
					break;
				case "Warning":
					imageUrl = "/Brareza/images/icn20Exclaim.gif";
					messageId = string.Format("{0}_div{1}Msg", this.ClientID, type);
					break;
				case "Error":
					imageUrl = "/Brareza/images/Ani-Critical.gif";
					messageId = string.Format("{0}_div{1}Msg", this.ClientID, type);
					break;
			}
			writer.AddAttribute( HtmlTextWriterAttribute.Src, imageUrl );
			writer.AddAttribute( HtmlTextWriterAttribute.Border, "0" );
			writer.RenderBeginTag( HtmlTextWriterTag.Img );
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.AddAttribute( HtmlTextWriterAttribute.Width, "99%" );
			writer.RenderBeginTag( HtmlTextWriterTag.Td );
			writer.AddAttribute( HtmlTextWriterAttribute.Style, "margin-bottom:0px;" );
			writer.AddAttribute( HtmlTextWriterAttribute.Id, messageId );
			writer.RenderBeginTag( HtmlTextWriterTag.Ul );
			// The ul is always opened and closed, so an empty category yields an empty list.
			this.WriteMessageList( writer, messages, messageClass, singleMessageClass );
			writer.RenderEndTag();
			writer.RenderEndTag();

			// The remaining calls close the row, the table and the div, in that order.
			writer.RenderEndTag();

			writer.RenderEndTag();

			writer.RenderEndTag();
		}

		protected void WriteScriptBlock(HtmlTextWriter writer)
		{
			// Emits an empty script element that only references an external file by a fixed
			// site-relative path. It is written once per Render, ahead of the boxes.
			writer.AddAttribute( HtmlTextWriterAttribute.Type, "text/javascript" );
			writer.AddAttribute( "language", "javascript" );
			writer.AddAttribute( HtmlTextWriterAttribute.Src, "/Brareza/NS/includes/MessagePanel.js" );
			writer.RenderBeginTag( HtmlTextWriterTag.Script );
			writer.RenderEndTag();
		}
	}
}
