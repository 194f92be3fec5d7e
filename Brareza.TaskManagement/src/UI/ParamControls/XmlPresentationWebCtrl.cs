using System;
using System.Xml;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Exceptions;
using Brareza.DotNetLib;
using Brareza.TaskManagement.Data;
using System.Text;

namespace Brareza.TaskManagement.UI.ParamControls
{
	/// <summary>
	/// Shows a task output property as indented, HTML-escaped XML inside a literal. Initialize
	/// reads the value, removes a leading XML declaration, parses the text and walks the elements
	/// recursively. FormatXmlOutput indents and dispatches the children, and FormatXmlLine writes
	/// an open tag, the children one level deeper, then the close tag. Text that does not parse is
	/// shown escaped instead.
	/// </summary>
	[System.Runtime.InteropServices.Guid("70bcb964-82b5-4b41-9f08-cca792945c14")]
	public class XmlPresentationWebCtrl : System.Web.UI.WebControls.Literal, ITaskPropertyDisplayCtrl
	{
		public XmlPresentationWebCtrl()
		{
		}

		protected string EscapeLine( string line )
		{
			string str = line;
			// The ampersand must be replaced first; otherwise the entities added by the later
			// replacements would be escaped again. For example, "a<b" becomes "a&lt;b" and not
			// "a&amp;lt;b".
			str = str.Replace("&", "&amp;");
			str = str.Replace("<", "&lt;");
			str = str.Replace(">", "&gt;");
			str = str.Replace("\"", "&quot;" );
			str = str.Replace("'", "&apos;" );
			return( str );
		}

		
		
		/// <summary>
		/// The caller writes the indent before the open tag; this method writes the indent for the
		/// close tag itself. Element names are written as they are, and only attribute values go
		/// through EscapeLine.
		/// </summary>
		protected void FormatXmlLine(StringBuilder sb, XmlNode node, int level)
		{
			//<testNode test="a">
			sb.Append("&lt;");
			sb.Append(node.Name);

			if ( node.Attributes != null )
			{
				foreach(XmlAttribute attr in node.Attributes)
				{				
					sb.Append(" ");
					sb.Append(attr.Name);
					sb.Append("=\"");
					sb.Append(EscapeLine(attr.Value));
					sb.Append("\"");
				}
			}
			sb.Append("&gt;<br>");

			FormatXmlOutput( sb, node, level+1 );

			for(int i = 0; i < level; i++)
			{
				// Two non-breaking spaces per level; for example, level 3 gives six.
				sb.Append("&nbsp;&nbsp;");
			}
			sb.Append("&lt;/");
			sb.Append(node.Name);
			sb.Append("&gt;<br>");
		}

		protected void FormatXmlOutput(StringBuilder sb, XmlNode node, int level)
		{
			// Level 0 means the node itself is the root, so it is formatted as one element and
			// followed by an extra break.
			if (level==0)
			{
				FormatXmlLine(sb,node,0);
				sb.Append("<br>");
				return;
			}

			foreach(XmlNode childnode in node.ChildNodes)
			{
				for(int i = 0; i < level;i++)
				{
					sb.Append("&nbsp;&nbsp;");
				}
				// Only element and text children produce output; comments, CDATA and other node
				// types are dropped.
				if(childnode.NodeType.Equals(XmlNodeType.Element))
				{
					FormatXmlLine(sb, childnode, level);
				}
				else if(childnode.NodeType.Equals(XmlNodeType.Text))
				{
					sb.Append(EscapeLine(childnode.InnerText));
					sb.Append("<br>");
				}
			}
		}

		#region ITaskPropertyDisplayCtrl Members

		public void Initialize(Attribute parameterAttribute, string propertyName, ITaskExecutionInstance instance)
		{

			string strMemo = instance.OutputPropertyValues[propertyName].ToString();
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			// The test is case-sensitive, and it cuts everything up to and including the first
			// '>'.
			if (strMemo.StartsWith("<?xml")) // discard the first line if it starts with an instruction
			{
				int pos = strMemo.IndexOf(">");
				strMemo = strMemo.Remove( 0, pos+1 );
			}
			try
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, the document does not fetch external DTDs or entities while it
				// loads.
				doc.XmlResolver = null;
				// Load the XML string.
				doc.LoadXml(strMemo);
				XmlNode root = doc.FirstChild;
				FormatXmlOutput(sb, root, 0);
				// If the XML does not parse, the raw text is kept and shown as escaped text.
				strMemo = sb.ToString();
			}
			catch(XmlException)
			{
				// Escaped raw text gets no <br> tags, so its line breaks collapse when the browser
				// renders it as HTML.
				strMemo = EscapeLine(strMemo);
			}
			// discard the first lines if they are break lines
			for( ; strMemo.StartsWith("<br>"); strMemo = strMemo.Substring(4) ) {}
			this.Text = strMemo;
		}

		public bool ShouldDisplay
		{
			get
			{
				// True whenever Initialize produced any text, including text from XML that failed
				// to parse.
				return ! (0 == this.Text.Length);
			}
		}

		#endregion
	}
}
