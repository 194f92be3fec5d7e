/*
 * Sets up a selector for software packages and defines one grid column's settings. In OnInit,
 * SoftwareSelectorControl fills the selector's titles, labels and flags from resources keyed to
 * its own type, then calls the base init. SimpleGridColumn holds one column's settings. ToXml and
 * FromXml round-trip them through matching attribute names on a "column" element.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

namespace Brareza.WebControls
{
    [RenderCssAndJSFiles(false, true)]
	[Guid("AC06B572-D887-4319-AE5A-239DA521A726")]
	[ToolboxData("<{0}:SoftwareSelectorControl runat=server></{0}:SoftwareSelectorControl>")]
    [Designer(typeof(SoftwareSelectorControlDesigner))]
	 [ToolboxBitmap(typeof(SelectorControlBase), "SelectorControlBase.SelectorControlBase.bmp")]
	public class SoftwareSelectorControl : SelectorControlBase
	{
		/// <summary>
		/// In a field initializer the current method is the constructor, so ReflectedType is
		/// SoftwareSelectorControl and resources are looked up for that type.
		/// </summary>
		ResourceManager rm = new ResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);

		public SoftwareSelectorControl()
		{
		}

		protected override void OnInit(EventArgs e)
		{
			// Every setting is assigned before base.OnInit at the end, so the base class sees
			// these values during its own initialisation.
			Title = rm.GetString("SelectSoftware");
			UsePicklist = true;
			ResourceType= rm.GetString("softwarePackages");
			ResourceTypeSingle = rm.GetString("softwarePackage"); 
			AvailableResourceTypeText = rm.GetString("availResType");
			SelectedResourceTypeText = rm.GetString("selectedResType");
			NoResourceTypeFoundText = rm.GetString("NoResTypeFound");
			NoResourceTypeSelectedText = rm.GetString("NoResTypeSelected");
			SelectText = rm.GetString("SelectAGroup");
			EnableSelectedCount = true;
			EnableOutOfWording = false;
			EnableOpenSave = true;
			// The same "softwareName" resource names both the grid column and the picklist column.
			GridColumnNames.Add(rm.GetString("softwareName"));
			PicklistColumnName = rm.GetString("softwareName");
			base.OnInit (e);
		}
	}

	[Serializable()]
	public class SimpleGridColumn
	{
		private string _Title = string.Empty;
		private string _DataColumn = string.Empty;
		private string _Template = string.Empty;
		private int _Width = 100;
		private bool _Visible = true;
		private bool _AvailableClientSide = true;
		private bool _AllowGroupBy = true;

        public SimpleGridColumn() { }

		public string Title
		{
			get
			{
				return _Title;
			}
			set
			{
				_Title = value;
			}
		}

		public string DataColumn
		{
			get
			{
				return _DataColumn;
			}
			set
			{
				_DataColumn = value;
			}
		}

		public string Template
		{
			get
			{
				return _Template;
			}
			set
			{
				_Template = value;
			}
		}

		public int Width
		{
			get
			{
				return _Width;
			}
			set
			{
				_Width = value;
			}
		}

		public bool Visible
		{
			get
			{
				return _Visible;
			}
			set
			{
				_Visible = value;
			}
		}

		public bool AvailableClientSide
		{
			get
			{
				return _AvailableClientSide;
			}
			set
			{
				_AvailableClientSide = value;
			}
		}

		public bool AllowGroupBy
		{
			get
			{
				return _AllowGroupBy;
			}
			set
			{
				_AllowGroupBy = value;
			}
		}

		/// <summary>
		/// The attributes go inside the using scope of the writer created for "column". The
		/// attribute "name" holds Title and "render" holds AvailableClientSide.
		/// </summary>
		internal void ToXml(XmlWriter wr)
		{
			using (new SimpleGridElementWriter(wr, "column"))
			{
				wr.WriteAttributeString("name", _Title);
				wr.WriteAttributeString("dataColumn", _DataColumn);
				wr.WriteAttributeString("template", _Template);
				wr.WriteAttributeString("width", _Width.ToString());
				// Boolean ToString gives "True" or "False", which Boolean.Parse in FromXml reads
				// back.
				wr.WriteAttributeString("visible", _Visible.ToString());
				wr.WriteAttributeString("render", _AvailableClientSide.ToString());
				wr.WriteAttributeString("allowGroup", _AllowGroupBy.ToString());
			}
		}

		/// <summary>
		/// Reads the attributes of the element the reader is on. A missing name, dataColumn or
		/// template yields null in place of the empty default. A missing width, visible, render or
		/// allowGroup makes the Parse call throw.
		/// </summary>
		internal void FromXml(XmlReader r)
		{
			_Title = r.GetAttribute("name");
			_DataColumn = r.GetAttribute("dataColumn");
			_Template = r.GetAttribute("template");
			_Width = Int32.Parse(r.GetAttribute("width"));
			_Visible = Boolean.Parse(r.GetAttribute("visible"));
			_AvailableClientSide = Boolean.Parse(r.GetAttribute("render"));
			_AllowGroupBy = Boolean.Parse(r.GetAttribute("allowGroup"));
		}
	}
}
