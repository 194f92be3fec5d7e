using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.SV.Resources;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// This control is a checkbox with a div around it.  When Enabled it displays
	/// with the highlighted css, otherwise it displays with the default css.
	/// </summary>
	[DefaultProperty("Text"), ToolboxData("<{0}:EnabledControl runat=server></{0}:EnabledControl>")]
	public class EnabledControl : CheckBox
	{
		/// <summary>
		/// Not serialized; the ResourceMgr property rebuilds it on first use.
		/// </summary>
		[ NonSerialized ]
		private ResourceManagerEx			m_resMgr;

		private string						m_strDisabledCssClass	= "frameEnabledFalse";
		private string						m_strEnabledCssClass	= "frameEnabledTrue";
		private string						m_strCurrentText		= string.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public EnabledControl()
		{
			TextAlign	= TextAlign.Right;

			// Runs the override so Text starts with the "Disabled" resource string, since a new
			// checkbox is unchecked; the resource manager is created lazily here.
			OnCheckedChanged( EventArgs.Empty );
			this.Width = Unit.Percentage( 100 );
		}

		/// <summary>
		/// CSS class used for the border when disabled
		/// </summary>
		[
		Browsable(		true ),
		Bindable(		true ),
		Category(),
		Description(	"The CSS Class to display the frame with when the policy is disabled" )
		]
		public string DisabledCssClass
		{
			get
			{
				return m_strDisabledCssClass;
			}

			set
			{
				m_strDisabledCssClass	= value;
			}
		}

		/// <summary>
		/// CSS class used for the border when enabled
		/// </summary>
		[
		Browsable(		true ),
		Bindable(		true ),
		Category(),
		Description(	"The CSS Class to display the frame with when the checkbox is checked" )
		]
		public string EnabledCssClass
		{
			get
			{
				return m_strEnabledCssClass;
			}

			set
			{
				m_strEnabledCssClass	= value;
			}
		}

		/// <summary>
		/// OnCheckedChanged
		/// </summary>
		/// <param name="e"></param>
		protected override void OnCheckedChanged(EventArgs e)
		{
			base.OnCheckedChanged (e);

			//set the text based on the state.
			Text = Checked ? ResourceMgr.GetString("Enabled") : ResourceMgr.GetString("Disabled");
		}

		/// <summary>
		/// LoadViewState
		/// </summary>
		/// <param name="savedState"></param>
		protected override void LoadViewState(object savedState)
		{
			//maintain ability to use default viewstate (do not remove)
			object[]	states	= ( object[] )savedState;
			// Slot 0 holds the base checkbox state; slots 1 and 2 must match the order written in
			// SaveViewState, or the CSS classes swap or the casts fail.
			base.LoadViewState( states[0] );

			m_strDisabledCssClass	= (string)states[1];
			m_strEnabledCssClass	= (string)states[2];
		}
		/// <summary>
		/// SaveViewState
		/// </summary>
		/// <returns></returns>
		protected override object SaveViewState()
		{
			// Order is a contract with LoadViewState: 0 is base state, 1 is the disabled class, 2
			// is the enabled class.
			object[]	states	= new object[]
							{
								//BaseCheckBox - page settings
								base.SaveViewState(),					//0
								m_strDisabledCssClass,					//1
								m_strEnabledCssClass,					//2
							};
			return states;
		}

		/// <summary>
		/// OnPreRender
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			//set the text based on the state.
			Text	= Checked ? ResourceMgr.GetString("Enabled"): ResourceMgr.GetString("Disabled");
		}
		/// <summary>
		/// Render html tree within a div element to this Page's Response
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render( HtmlTextWriter writer )
		{

			//add the div style and id attributes to the div tag
			writer.AddAttribute(	HtmlTextWriterAttribute.Class,
									Checked ? EnabledCssClass : DisabledCssClass );

			// Id and Name get a "_div" suffix on UniqueID so the frame never collides with the
			// checkbox's own id; client code that finds the frame depends on this suffix.
			writer.AddAttribute(	HtmlTextWriterAttribute.Id,
									UniqueID + "_div" );

			writer.AddAttribute(	HtmlTextWriterAttribute.Name,
									UniqueID + "_div" );

			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			//base class render
			base.Render(writer);

			//newline
			writer.WriteLine();

			writer.RenderEndTag();
			writer.WriteLine();
		}
		private		ResourceManagerEx ResourceMgr
		{
			get
			{
				// Lock on the instance so that concurrent first calls create only one resource
				// manager.
				lock(this)
				{
					if( null == m_resMgr )
					{
						m_resMgr = new ResourceManagerEx(MethodBase.GetCurrentMethod().ReflectedType);
					}
				}
				return m_resMgr;
			}
		}
	}
}
