using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.IO;
using System.ComponentModel.Design.Serialization;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// This is the main clas behind the ButtonController. Control Designer are what what give controls
	/// 'DesignTime' functionality,
	/// See SDK  http://msdn.microsoft.com/en-us/library/sfdbb7y9(VS.80).aspx
	/// 
	/// This ControlDesigner does the following:-
	/// . Renders a plain html description whilst the control is being used in the Microsoft Visual Studio .NET designer, but only if that control hasn't been given any buttons.
	/// . Offers 'Add Button' and 'Remove Button' verbs on the control's context menu.
	/// </summary>
[Guid("87D2792E-A365-421c-9EB6-E014460501D8")]
public class ButtonControlDesigner : ControlDesigner, INamingContainer 
{

		private DesignerVerb	verbAddButton;
		private DesignerVerb	verbRemoveButton;

		public ButtonControlDesigner()
		{

			verbAddButton    = new DesignerVerb("Add Button",    new EventHandler(AddButton));
			verbRemoveButton = new DesignerVerb("Remove Button", new EventHandler(RemoveButton));
			this.Verbs.Add(verbAddButton);
			this.Verbs.Add(verbRemoveButton);
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);

			// Design-time HTML waits until loading is complete, so the Buttons collection is
			// filled before GetDesignTimeHtml reads it.
			SetViewFlags(ViewFlags.DesignTimeHtmlRequiresLoadComplete, true);

			// check to see if the component has been added to the page yet
			ISelectionService selService = (ISelectionService)GetService(typeof(ISelectionService));
			IComponentChangeService changeSvc = (IComponentChangeService)GetService(typeof(IComponentChangeService));

			// The subscription depends on the selection service, not on changeSvc itself, so
			// changeSvc is assumed present whenever selService is.
			if (selService != null)
			{
				// add the event handler for the component changed event
				changeSvc.ComponentChanged +=new ComponentChangedEventHandler(OnComponentChanged);
			}

			ModifyMenu();
		}


		protected override void Dispose( bool disposing )
		{

			ISelectionService selService = (ISelectionService)GetService(typeof(ISelectionService));
			IComponentChangeService changeSvc = (IComponentChangeService)GetService(typeof(IComponentChangeService));

			// The same condition as Initialize, so the handler is removed only where it was added.
			if (selService != null)
			{
				// remove the event handler for the component changed event
				changeSvc.ComponentChanged -=new ComponentChangedEventHandler(OnComponentChanged);
			}
			base.Dispose (disposing);
		}

		protected override string GetEmptyDesignTimeHtml()
		{
			string graphics;
			graphics  = "<table style='font-family: Tahoma; font-size: ";
			graphics += "8pt; color:buttontext; background-color:buttonface; border: solid";
			graphics += "1px border-top-color: buttonhighlight; border-left-color:";
			graphics += "buttonhightlight; border-right-color: buttonshadow; borderbottom-";
			graphics += "color: buttonshadow'>";
			graphics += "<tr><td><b>ButtonArrayControl</b> - " +ID + "</td></tr>";
			graphics += "<tr><td>Please Add / Remove Button through  ";
			graphics += "Buttons (Collection) property in the Properties pane of this control,</td></tr>";
			graphics += "<tr><td>or by right-clicking this Control and ";
			graphics += "choosing 'Add Button' or 'Remove Button'.</td></tr>";
			graphics += "</table>";
			return graphics;
		}

		public override string GetDesignTimeHtml()
		{

			StringWriter sw = new StringWriter();   
			HtmlTextWriter hw = new HtmlTextWriter(sw);
			ButtonArrayControl ctlButtonController = ( ButtonArrayControl)Component;
			// Buttons are shown only when the collection has items; otherwise the help table from
			// GetEmptyDesignTimeHtml is shown.
			if (ctlButtonController != null && ctlButtonController.Buttons.Count >0)
			{
				// Controls are cleared and rebuilt from Buttons on every call, so each preview
				// shows the current collection once, with a spacer after each button.
				ctlButtonController.Controls.Clear();
				foreach (Button btn in ctlButtonController.Buttons)
				{

					ctlButtonController.Controls.Add(btn);
					ctlButtonController.Controls.Add(new LiteralControl(ctlButtonController.getBtnSpaces()));

				}
				ctlButtonController.RenderControl(hw);
				return sw.ToString();
			
			}
			else
				return GetEmptyDesignTimeHtml();

		}

		public override void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			// The designer receives change events for every component on the page; only changes to
			// its own control refresh the menu.
			if (Component == e.Component)
			{
				base.OnComponentChanged(sender, e);
				// update the context menu
				ModifyMenu();
			}
		}

		private void AddButton(object sender, EventArgs e)
		{
			ButtonArrayControl ctlButtonController = ( ButtonArrayControl)Component;		
			Button btn = new Button();
			// Names follow the count, so the third added button becomes "button3"; after a remove,
			// names can repeat.
			btn.Text = "button" + (ctlButtonController.Buttons.Count+1);
			ctlButtonController.Buttons.Add(btn);
			// now update the designer and the context menu state
			OnComponentChanged(this, new ComponentChangedEventArgs(ctlButtonController, null, null, null));
		}
		private void  RemoveButton (object sender, EventArgs e)
		{
			ButtonArrayControl ctlButtonController = ( ButtonArrayControl)Component;

			// The guard makes Remove a no-op on an empty collection instead of throwing.
			if (ctlButtonController.Buttons.Count > 0)
			{
				ctlButtonController.Buttons.RemoveAt(ctlButtonController.Buttons.Count-1);
			
			}

			// now update the designer and the context menu state
			OnComponentChanged(this, new ComponentChangedEventArgs(ctlButtonController, null, null, null));
		}

		private void ModifyMenu()
		{
			ButtonArrayControl ctlButtonController = ( ButtonArrayControl)Component;

			// "Remove Button" is hidden while there are no buttons and is re-evaluated after every
			// add or remove.
			verbRemoveButton.Visible = (ctlButtonController.Buttons.Count > 0);

		
		}
	
	}
}
