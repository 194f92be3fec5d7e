using System;
using System.IO;
using System.Web.UI;

namespace Brareza.NS.Controls
{
	public class LinkCtrl : Control, ICloneable
	{
		private string m_InnerText = string.Empty;
		private string m_HRef = string.Empty;
		private string m_Title = string.Empty;
		private string m_Target = string.Empty;

		public LinkCtrl()
		{
		}

		public LinkCtrl(string innerText)
		{
			m_InnerText = innerText;
		}

		public string InnerText
		{
			get { return m_InnerText; }
			set { m_InnerText = value; }
		}

		public string HRef
		{
			get { return m_HRef; }
			set { m_HRef = value; }
		}

		public string Title
		{
			get { return m_Title; }
			set { m_Title = value; }
		}

		public string Target
		{
			get { return m_Target; }
			set { m_Target = value; }
		}

		protected override void Render(HtmlTextWriter output)
		{
			output.AddAttribute(HtmlTextWriterAttribute.Href, m_HRef);
			if (!string.IsNullOrEmpty(m_Title))
				output.AddAttribute(HtmlTextWriterAttribute.Title, m_Title);
			if (!string.IsNullOrEmpty(m_Target))
				output.AddAttribute(HtmlTextWriterAttribute.Target, m_Target);
			output.RenderBeginTag(HtmlTextWriterTag.A);
			output.WriteEncodedText(m_InnerText);
			output.RenderEndTag();
		}

		/// <summary>Renders the link to its HTML.</summary>
		public override string ToString()
		{
			using (StringWriter sw = new StringWriter())
			using (HtmlTextWriter writer = new HtmlTextWriter(sw))
			{
				Render(writer);
				return sw.ToString();
			}
		}

		public virtual object Clone()
		{
			return Clone(new LinkCtrl());
		}

		protected object Clone(LinkCtrl ctrl)
		{
			ctrl.InnerText = m_InnerText;
			ctrl.HRef = m_HRef;
			ctrl.Title = m_Title;
			ctrl.Target = m_Target;
			return ctrl;
		}
	}
}
