using System;
using System.ComponentModel;
using System.Web.UI;
using System.Collections;
using System.Web.UI.WebControls;
using Brareza.NS.ItemManagement;
using System.Collections.Generic;
using System.IO;
using Brareza.Common.Collections.Generic;
#region debug include
#endregion

namespace Brareza.NS.UI.Controls
{
	[ToolboxData("<{0}:PageDisable runat=server></{0}:PageDisable>"),
	DefaultProperty("Disable")]
	public class HierarchyPageDisableCtrl : System.Web.UI.WebControls.WebControl, INamingContainer
	{
		
		private DisableMode mDisable;
		private ArrayList mExclusions = new ArrayList();

		/// <summary>
		/// Runs in PreRender so controls added or enabled during earlier events are caught by the
		/// disabling pass.
		/// </summary>
		override protected void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			//this is ugly. we have to figure out first if we're going to disable this whole page or not.
			bool disableHierarchy = false;
			// Auto mode disables only when the query string names an existing item that is
			// hierarchy managed; "guid" is tried first, then "ItemGuid".
			if(mDisable == DisableMode.Auto)
			{
				string guidString = this.Page.Request.QueryString["guid"];
				if(guidString == null || guidString == String.Empty)
					guidString = this.Page.Request.QueryString["ItemGuid"];
				if(guidString != null && guidString != String.Empty)
				{
					try
					{
						// A malformed GUID, or any failure in the lookups, leaves the page enabled
						// instead of failing the request.
						Guid guid = new Guid(guidString);
						if( Item.ItemExists( guid ) )
						{
							if(ItemHelper.IsHierarchyManaged(guid))
							{
								disableHierarchy = true;
							}
						}
					}
					catch (Exception)
					{
						//do nothing... in most cases probably.
						disableHierarchy = false;
					}
				}
			}
            
			if (mDisable == DisableMode.On || disableHierarchy)
			{
				if( this.Page == null )
					return;

				foreach (Control ctrl in this.Page.Controls)
				{
					DisableControl(ctrl);
				}
			}
		}

		/// <summary>
		/// Walks the control tree depth first. An excluded control returns early, so neither it nor
		/// its children are disabled. Its ancestors are re-enabled as well, because a disabled
		/// container would still disable its children.
		/// </summary>
		private void DisableControl(Control control)
		{
			if(mExclusions != null && mExclusions.Contains(control))
			{
				//they want to always enable this control... so continue on our merry way
				//we need to make sure that the parent controls are also enabled...
				Control _parent = control.Parent;
				while(_parent != null)
				{	
					//re-enable the parent control...
					if (_parent is System.Web.UI.HtmlControls.HtmlControl)
					{
						(_parent as System.Web.UI.HtmlControls.HtmlControl).Disabled = false;
					}
					else if(_parent is System.Web.UI.WebControls.WebControl)
					{
						(_parent as System.Web.UI.WebControls.WebControl).Enabled = true;
					}
					_parent = _parent.Parent;
				}
				return;
			}
			else
			{ 
				// we have a web control try to disable the control
				if (control is System.Web.UI.WebControls.WebControl)
				{
					//We are going to check to see if there is a disabled image that we can use... we need to get the physical path and
					//perform a manipulation on the site.
					if (control is System.Web.UI.WebControls.ImageButton)
					{
						System.Web.UI.WebControls.ImageButton imageBtnCtrl = control as System.Web.UI.WebControls.ImageButton;
						imageBtnCtrl.Enabled = false;

						string physicalFileName = null;
						try { physicalFileName = this.Page.Server.MapPath(imageBtnCtrl.ImageUrl); }
						catch (System.Web.HttpException) { }
						FileInfo info = physicalFileName == null ? null : new FileInfo(physicalFileName);
						// For example, "c:\site\img\save.gif" becomes
						// "c:\site\img\save-disabled.gif". The swap happens only if that file
						// exists, and Replace changes every match of the extension text in the
						// path.
						string disabledPhysicalFileName = (info == null || info.Extension.Length == 0) ? null : info.FullName.Replace(info.Extension, "-disabled" + info.Extension);

						if ( File.Exists( disabledPhysicalFileName ) )
						{
							imageBtnCtrl.ImageUrl = imageBtnCtrl.ImageUrl.Replace(info.Extension, "-disabled" + info.Extension);
						}
					}
					else if (control is System.Web.UI.WebControls.Image)
					{
						System.Web.UI.WebControls.Image imageCtrl = control as System.Web.UI.WebControls.Image;
						imageCtrl.Enabled = false;

						string physicalFileName = null;
						try { physicalFileName = this.Page.Server.MapPath(imageCtrl.ImageUrl); }
						catch (System.Web.HttpException) { }
						FileInfo info = physicalFileName == null ? null : new FileInfo(physicalFileName);
						string disabledPhysicalFileName = (info == null || info.Extension.Length == 0) ? null : info.FullName.Replace(info.Extension, "-disabled" + info.Extension);

						if ( File.Exists( disabledPhysicalFileName ) )
						{
							imageCtrl.ImageUrl = imageCtrl.ImageUrl.Replace(info.Extension, "-disabled" + info.Extension);
						}
					}
					else
					{
						System.Web.UI.WebControls.WebControl webCtrl = control as System.Web.UI.WebControls.WebControl;
						webCtrl.Enabled = false;
					}
				}
				else if (control is System.Web.UI.HtmlControls.HtmlControl)
				{   
					// The form itself is left enabled, since disabling it would disable everything
					// inside it.
					if ( !( control is System.Web.UI.HtmlControls.HtmlForm ) )
					{
						System.Web.UI.HtmlControls.HtmlControl htmlCtrl = control as System.Web.UI.HtmlControls.HtmlControl;
						htmlCtrl.Disabled = true;
					}
				}
				else
				{
					//try a reflective approach.
					System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public;
					Type type = control.GetType();

                    // For other controls, a public bool Enabled property is set through
                    // reflection. Controls without one are left as they are but still recursed
                    // into.
                    System.Reflection.PropertyInfo enabledProperty = type.GetProperty("Enabled");
					//this is the search check...
					if (enabledProperty != null && enabledProperty.PropertyType == typeof(bool))
					{
						type.InvokeMember("Enabled", flags | System.Reflection.BindingFlags.SetProperty, null, control, new object[] { false });
					}
				}
			}

			//cycle through the controls.. and disable them as well.
			foreach (Control childCtrl in control.Controls)
			{
				DisableControl(childCtrl);
			}
			
		}

		public DisableMode DisablePage
		{
			set{ this.mDisable = value; }
			get{ return mDisable; }
		}

		public void AddExcludedControl(Control control)
		{
			// Matching uses reference equality on the control instances, so the same instances
			// must be passed in before PreRender.
			mExclusions.Add(control);
		}
		public void RemoveExcludedControl(Control control)
		{
			if(mExclusions.Contains(control))
				mExclusions.Remove(control);
		}
		public void ClearExcludedControls()
		{
			mExclusions.Clear();
		}
	}
}
