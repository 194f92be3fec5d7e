using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.WebControls;
namespace Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls
{
	/// <summary>
	/// Summary description for SoftwareSelector.
	/// </summary>
	[ System.Runtime.InteropServices.Guid( "FF0437CB-62E1-49b3-BDAA-B34E8232CAB1" ) ]
	public class SoftwareSelector : SelectorBase
	{
		/// <summary>
		/// Created in CreateChildControls; null until EnsureChildControls has run.
		/// </summary>
		protected SoftwareSelectorControl sc;

		public override SelectorControlBase SelectorControl
		{
			get
			{
				return sc;
			}
		}

		/// <summary>
		/// Child controls are built before base initialization so sc exists when the base class and
		/// view state reach it.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			EnsureChildControls();
			
			base.OnInit (e);

		}

		/// <summary>
		/// OnLoad override for the Software Selector
		/// </summary>
		/// <param name="e">base class EventArgs</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

            Page.Title = "SoftwareSelectorControl";
			// Only a stand-alone page takes the data provider type from the query string; inside a
			// wrapper the wrapper sets it.
			if( !FromWrapper )
			{
				sc.DataProviderType = Page.Request.QueryString["DataProviderType"];
			}
		}

		protected override void CreateChildControls()
		{
			// remove any existing controls before creating them (avoid problems from biew state)
			Controls.Clear();

			// call the parents method
			base.CreateChildControls ();

			// create our selector control
            sc = new SoftwareSelectorControl();
			// set the control ID
			sc.ID = "sc";
			
			// set the operating mode to single so the selector returns a single value.
			sc.OperatingMode = SelectorModes.Dialog;
			
			// Add the control to the list of controls for this object
			Controls.Add( sc );

			// Set here so a later EnsureChildControls does not clear and rebuild the controls.
			ChildControlsCreated = true;
		}
	}
}
