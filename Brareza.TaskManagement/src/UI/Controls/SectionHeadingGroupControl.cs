using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using Brareza.WebControls;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// A section heading control with a body panel.
	/// </summary>
	[Guid("f62c3483-58e0-4a1b-ac9d-047e6588c38e")]
	public class SectionHeadingGroupControl : WebControl, INamingContainer
	{
		/// <summary>
		/// Protected so subclasses can reach the heading and body directly.
		/// </summary>
		protected SectionHeadingControl m_sectionHeading = new SectionHeadingControl();
		protected Panel m_body = new Panel();

		/// <summary>
		/// Initializes a new instance of the <see cref="SectionHeadingGroupControl"/> class.
		/// </summary>
		public SectionHeadingGroupControl() : base()
		{
            m_body.CssClass = "BrarezaTMPageBodySpacingDiv";
		}

		/// <summary>
		/// Gets a reference to the section heading control.
		/// </summary>
		/// <value>A <see cref="SectionHeadingControl"/>.</value>
		public SectionHeadingControl SectionHeading
		{
			get
			{
				EnsureChildControls();
				return m_sectionHeading;
			}
		}

		/// <summary>
		/// Gets a reference to the body panel control.
		/// </summary>
		/// <value>A <see cref="Panel"/>.</value>
		public Panel Body
		{
			get
			{
				EnsureChildControls();
				return m_body;
			}
		}

		/// <summary>
		/// Gets or sets the heading text.
		/// </summary>
		/// <value>A <see cref="string"/>.</value>
		public string Text
		{
			get
			{
				EnsureChildControls();
				return m_sectionHeading.Text;
			}
			set
			{
				EnsureChildControls();
				m_sectionHeading.Text = value;
			}
		}

		#region implementation methods

		/// <summary>
		/// Override of Control.CreateChildControls. Create the controls, add them to the collection, and set their basic properties.
		/// </summary>
		protected override void CreateChildControls()
		{
			// The short IDs "sh" and "b" stay unique because this control is a naming container.
			m_sectionHeading.ID = "sh";
			Controls.Add(m_sectionHeading);

			m_body.ID = "b";
			Controls.Add(m_body);
		}

		/// <summary>
		/// Renders only the children, so this control's own tag, CSS class and style attributes are
		/// never written out.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			RenderChildren(writer);
		}

		#endregion
	}
}
