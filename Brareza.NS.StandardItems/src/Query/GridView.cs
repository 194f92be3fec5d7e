/*
 * A report view that shows query results as a grid and keeps a list of column names to hide. ToXml
 * writes the list as a view element of type "grid" with one CDATA "hide" child per hidden column.
 * FromXml replaces the list with the "hide" children it finds. The list also decides which columns
 * ToCopyString copies.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Data;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Presentation;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.Query
{
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Serializable]
	public class GridView : ViewBase, IView	
	{
		public StringCollection m_HiddenColumns;

		public StringCollection HiddenColumns
		{
			get	{ return m_HiddenColumns; }
		}

		public GridView()
		{
			m_HiddenColumns = new StringCollection();
		}

		public GridView(XmlNode xmlNode)
		{
			// The list must exist before FromXml runs, because FromXml clears it and adds to it.
			m_HiddenColumns = new StringCollection();
			this.FromXml(xmlNode);
		}
		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("view");
			xw.WriteAttributeString("type", "grid"); 
			ToXmlContent(xw);                        
			xw.WriteEndElement();
		}

		protected override void ToXmlContent(XmlWriter xw)
		{
			base.ToXmlContent (xw);
			if (HiddenColumns.Count>0)
			{
				foreach (string hidden in HiddenColumns)
				{
					xw.WriteStartElement("hide");
					xw.WriteCData(hidden);
					xw.WriteEndElement();
				}
			}

		}

		public override void FromXml(XmlNode node)
		{
			base.FromXml (node);

			// Clearing first makes a repeated load replace the hidden set instead of adding to it.
			HiddenColumns.Clear();

			XmlNodeList hide = node.SelectNodes("hide");
			// Do Hidden COlumns
			foreach(XmlNode n in hide)
			{
				HiddenColumns.Add(n.InnerText);
			}

		}

		/// <summary>
		/// A column is copied only if it is not hidden and its name does not start with "_", so
		/// underscore columns are never copied.
		/// </summary>
		public override string ToCopyString(DataView view)
		{
			//Make a list of columns that are not hidden.
			StringCollection columns = new StringCollection();

			//Add non hidden columns.
			foreach(DataColumn dc in view.Table.Columns)
			{
				if (!HiddenColumns.Contains(dc.ColumnName))
					if (!dc.ColumnName.StartsWith("_"))
						columns.Add(dc.ColumnName);
			}
			return ToCopyString(view, columns);
		}

		protected override string RenderingControlAssembly
		{
			get { return "Brareza"; }
		}
		protected override string RenderingControlName	
		{ 
			get { return "Brareza.NS.UI.Controls.ViewControls.GridViewCtrl"; } 
		}
	}
}
