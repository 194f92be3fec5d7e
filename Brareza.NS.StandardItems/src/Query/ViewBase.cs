using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using System.Xml;

using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Presentation;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Reporting;


namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Abstract base class for all views, created to share some common functionality.  All objects
	/// derived from this should be serializable.
	/// </summary>
	[Serializable, Obsolete("6.0 reporting will be removed at some future date.")]
	public abstract class ViewBase : IView
	{
		#region attributes

		private bool m_Default = false;
		private bool m_Enabled = true;

		/// <summary>
		/// Flag indicating that this view should be loaded (displayed) by default on the Web Console,
		/// when more than one view is supported by a report.  It is an error to set this property to
		/// true for more than one view supported by a report.
		/// </summary>
		public bool Default {
			get { return m_Default; }
			set { m_Default = value; }
		}

		/// <summary>
		/// Flag indicating whether this report is "Enabled".  If it is not enabled, it will not be
		/// sent to any Web Console.
		/// </summary>
		public bool Enabled {
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		#endregion attributes

		#region abstract methods
		/// <summary>
		/// Serialize this instance to XML.
		/// </summary>
		public abstract void ToXml(System.Xml.XmlWriter xw);

		/// <summary>
		/// Generate a tab-delimited output suitable for pasting into Excel.  Includes
		/// all the columns and rows in the view.
		/// </summary>
		public abstract string ToCopyString(System.Data.DataView view);

		/// <summary>
		/// Name of the assembly that holds the control rendering this view.
		/// </summary>
		protected abstract string RenderingControlAssembly {
			get;
		}

		/// <summary>
		/// Full type name of the control rendering this view.
		/// </summary>
		protected abstract string RenderingControlName {
			get;
		}
		#endregion abstract methods

		#region virtual methods

		/// <summary>
		/// Backcompatibility method; gets you a string description of this view as XML.
		/// </summary>
		public String ToXml()
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xw = new XmlTextWriter( sw );
			xw.Formatting = Formatting.Indented;
			this.ToXml(xw);

			return sw.ToString();
		}

		/// <summary>
		/// Hydrates this instance from the XML passed in.  Causes an exception if the XML is bad.
		/// </summary>
		public void FromXml( String xmlString )
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, no external DTDs or entities are fetched while parsing.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xmlString);

			this.FromXml(xmlDoc.DocumentElement);
		}

		/// <summary>
		/// Serializes the common elements of <c>ViewBase</c>.  Derived classes should write their
		/// own code to write out those properties defined and used in their class.
		/// </summary>
		protected virtual void ToXmlContent(XmlWriter xw)
		{
			// bool.ToString writes "True" or "False", which FromXml reads back with
			// Convert.ToBoolean.
			xw.WriteElementString("enabled", this.m_Enabled.ToString());
			xw.WriteElementString("default", this.m_Default.ToString());
		}

		/// <summary>
		/// Deserializes the common elements of <c>ViewBase</c>.  Derived classes should write their
		/// own code to read in those properties defined and used in their class.
		/// </summary>
		public virtual void FromXml(XmlNode xmlNode)
		{
			// Reset to the defaults first, so an element missing from the XML gives enabled true
			// and default false rather than keeping values from an earlier load.
			m_Enabled = true;
			m_Default = false;

			XmlNode x_enabled = xmlNode.SelectSingleNode("enabled");
			if (x_enabled != null)
				m_Enabled = Convert.ToBoolean(x_enabled.InnerText);

			XmlNode x_default = xmlNode.SelectSingleNode("default");
			if (x_default != null)
				m_Default = Convert.ToBoolean(x_default.InnerText);
		}
		#endregion virtual methods

		#region static factory methods
		/// <summary>
		/// Factory method that deserializes a <c>View</c> of the appropriate and correct type.
		/// </summary>
		public static ViewBase XmlFactory(XmlNode xmlNode)
		{
			ViewBase view;

			XmlAttribute typeAttribute = xmlNode.Attributes["type"];
			// A missing type attribute becomes an empty string, which no case matches, so it
			// throws below.
			string viewType = (typeAttribute != null) ? typeAttribute.Value : "";

			switch (viewType)
			{
				case "chart":
					view = new ChartView(xmlNode);
					break;

				case "grid":
					view = new GridView(xmlNode);
					break;

				case "html":
					view = new HtmlView(xmlNode);
					break;

				case "pivot":
					view = new PivotView(xmlNode);
					break;

				default:
					throw new BrireRenException("Unexpected view type: " + xmlNode.OuterXml);
			}
			return view;
		}
		#endregion factory methods

		/// <summary>
		/// Generates a <c>string</c> of tab-delimited rows and columns that contain the
		/// data passed in.  This format is suitable for pasting into Excel.
		/// </summary>
		protected string ToCopyString(System.Data.DataView view, StringCollection columnNames)
		{
			StringBuilder sb = new StringBuilder();
			ArrayList cols = new ArrayList();

			// build an ArrayList of the columns that need to be included
			// build the header row at the same time.
			string sep = "";
			// Output columns follow the order of columnNames, and a name listed twice is written
			// twice. Header and rows both use cols, so skipping a missing column keeps them
			// aligned.
			foreach (string colName in columnNames)
			{
				if (view.Table.Columns.Contains(colName))
				{
					cols.Add(view.Table.Columns[colName]);

					sb.Append(sep);
					sep = "\t";
					// Tabs and line breaks become spaces so a name cannot split a cell or a row.
					sb.Append( colName.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '));
				}
				else
				{
					EventLog.ReportInfo("Column '" + colName + "' does not exist in the view, ignoring.", "ViewBase/ToCopyString");
				}
			}
			sb.Append("\r\n"); // Excel wants \r\n as the new line delimiter, not just \n.

			// now build each row
			foreach (DataRowView rowView in view)
			{
				// Reset per row so no line starts with a tab. With no rows the result is just the
				// header line.
				sep = "";
				foreach (DataColumn col in cols)
				{
					sb.Append(sep);
					sep = "\t";

					// Insert no tabs in the copy string. Excel will display tabbed obejcts as if they were a different column.
					sb.Append(rowView.Row[col].ToString().Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '));
				}
				sb.Append("\r\n"); // Excel wants \r\n as the new line delimiter, not just \n.
			}

			return sb.ToString();
		}

		/// <summary>
		/// See inherited doc.
		/// </summary>
		public virtual IViewControl NewRenderingControl()
		{
			// The as cast gives null instead of throwing when the object is not an IViewControl.
			IViewControl viewControl =
				CustomLoader.CreateAndVerify(RenderingControlAssembly, RenderingControlName, typeof(IViewControl))
					as IViewControl;
			return viewControl;
		}
	}
}
