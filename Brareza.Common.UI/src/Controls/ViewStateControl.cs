/*
 * Lets other code persist values through this control's view state: SaveState fires before saving,
 * LoadState after restoring, and State exposes the StateBag.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls
{
	[Guid("12067F67-A396-4bd9-9609-12B4CEB7554E")]
	public class ViewStateControl:WebControl
	{
		public ViewStateControl()
		{
			EnableViewState=true;
		}
		public event EventHandler SaveState;
		public event EventHandler LoadState;
		protected void OnSaveState(object sender, EventArgs e)
		{
			if (SaveState!=null)
			{
				SaveState(sender, e);
			}
		}
		protected override object SaveViewState()
		{
			// Fires before the base save so values that handlers put in State are saved with it.
			OnSaveState(this, null);
			return base.SaveViewState ();
		}
		protected void OnLoadState(object sender, EventArgs e)
		{
			if (LoadState!=null)
			{
				LoadState(sender, e);
			}
		}
		protected override void LoadViewState( object savedState)
		{
			base.LoadViewState (savedState);
			// Fires after the base load so handlers see the restored values.
			OnLoadState(this, null);
		}
		public StateBag State
		{
			get
			{
				return ViewState;
			}
		}
	}
}
