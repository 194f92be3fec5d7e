using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

 
namespace Brareza.NS.UI.Controls.CheckTree
{
	/// <summary>
	/// A checkbox with an optional image and a link text.
	/// </summary>
	[System.Web.UI.ToolboxData("<{0}:CheckBoxEx runat=server></{0}:CheckBoxEx>")]
	internal class CheckBoxEx : WebControl, INamingContainer
	{
		private CheckBox m_Checkbox;
		private Image m_Image;
		private HyperLink m_lblText;
		private string m_strData = string.Empty;

		/// <summary>
		/// Initializes a new instance of the CheckBoxEx control.
		/// </summary>
		public CheckBoxEx()
		{
			m_Checkbox = new CheckBox();
			// Fixed child IDs do not clash between instances because this control is a naming
			// container, which prefixes each child's UniqueID.
			m_Checkbox.ID = "Checkbox";
			Controls.Add(m_Checkbox);

			m_Image = new Image();
			m_Image.Visible = false;
			m_Image.ID = "Image";
			m_Image.ImageAlign = ImageAlign.AbsMiddle;
			Controls.Add(m_Image);

			m_lblText = new HyperLink();
			m_lblText.Style.Add("display", "inline");
			m_lblText.Style.Add("text-decoration", "none");
			m_lblText.ID = "Text";
			Controls.Add(m_lblText);
		}

		#region Public properties

		public bool ShowCheckBox
		{
			get
			{
				return m_Checkbox.Visible;
			}
			set
			{
				m_Checkbox.Visible = value;
			}
		}

		public string ImageUrl
		{
			get
			{
				return m_Image.ImageUrl;
			}
			set
			{
				// Null becomes empty, and the image is shown only while a URL is set.
				m_Image.ImageUrl = ((value == null) ? string.Empty : value);
				if (m_Image.ImageUrl == string.Empty)
				{
					// Don't show the image if we aren't supposed to
					m_Image.Visible = false;
				}
				else
				{
					// We know we should be visible now
					m_Image.Visible = true;
				}
			}
		}

		public string Text
		{
			get
			{
				return m_lblText.Text;
			}
			set
			{
				m_lblText.Text = value;
			}
		}

		public bool Checked
		{
			get
			{
				return m_Checkbox.Checked;
			}
			set
			{
				m_Checkbox.Checked = value;
			}
		}

		public string ItemData
		{
			get
			{
				return m_strData;
			}
			set
			{
				m_strData = value;
			}
		}

		/// <summary>
		/// Styles go to the link text, not to the outer element.
		/// </summary>
		public CssStyleCollection Style
		{
			get
			{
				return m_lblText.Style;
			}
		}

		public string NavigateUrl
		{
			get
			{
				return m_lblText.NavigateUrl;
			}
			set
			{
				m_lblText.NavigateUrl = value;
			}
		}


		public string Target
		{
			get
			{
				return m_lblText.Target;
			}
			set
			{
				m_lblText.Target = value;
			}
		}
		#endregion
		#region Public methods

		/// <summary>
		/// Loads the state of the control from the client
		/// </summary>
		internal void LoadFromRequest(HttpRequest Request)
		{
			// Browsers post "on" for a checked box without a value attribute and send nothing for
			// an unchecked one, so any other result counts as unchecked.
			if (Request[m_Checkbox.UniqueID] == "on")
			{
				m_Checkbox.Checked = true;
			}
			else
			{
				m_Checkbox.Checked = false;
			}
		}

		#endregion
	}
}
