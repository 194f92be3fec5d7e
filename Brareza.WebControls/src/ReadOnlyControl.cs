/*
 * Makes a page read-only during pre-render by walking the control tree from Page.Controls downward
 * and disabling each control it reaches. Each control is handled by kind: image buttons and
 * images, other web controls, HTML controls, and anything else through reflection. Excluded
 * controls and hidden inputs are left alone and their ancestors are re-enabled so they stay
 * usable. Types marked with InternalReadOnlyHandlingAttribute are not recursed into; IHierarchy
 * types among them get their own ReadOnly flag set. Setting PageIsReadOnly to true after
 * pre-render has run applies the walk at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
	/// <summary>
	///		Makes the controls of a page read-only, apart from the excluded controls.
	/// </summary>
    [Designer(typeof(ReadOnlyControlDesigner))]
	[DefaultProperty("Enabled")]
	[Guid("9B60DA27-817B-4931-B68D-8AFBB36EF17B")]
	[ToolboxData("<{0}:ReadOnlyControl runat=server></{0}:ReadOnlyControl>")]
	[ToolboxBitmap(typeof(ReadOnlyControl), "ReadOnlyControl.ReadOnlyControl.bmp")]
	public class ReadOnlyControl : System.Web.UI.WebControls.WebControl
	{
		#region Properties
		private bool _PageIsReadOnly = false;
		private Common.Collections.Generic.ISet<Control> _ExcludedControls = new Common.Collections.Generic.Set<Control>();
		/// <summary>
		/// Becomes true once OnPreRender has run; the PageIsReadOnly setter checks it to decide
		/// whether to disable controls immediately.
		/// </summary>
		bool afterLoad = false;

		[Bindable(true),
		Category("Brareza"), 
		DefaultValue(""), 
		Description("Determines whether the page is set to ReadOnly."), 
		Localizable(false)]
		public bool PageIsReadOnly
		{
			get 
			{
				return _PageIsReadOnly;
			}
			set 
			{
				_PageIsReadOnly = value;
				// Before pre-render the flag is only stored and OnPreRender does the work. Setting
				// it back to false re-enables nothing.
				if(afterLoad == true && PageIsReadOnly == true)
				{
					// Unlike OnPreRender, this loop has no try/catch, so an exception from any
					// control reaches the caller of the setter.
					foreach(Control current in Page.Controls)
					{
						DisableControl(current);
					}
				}
			}
		}

		[Bindable(true),
		Category("Brareza"), 
		DefaultValue(""), 
		Description("List of controls that will not be set as read-only by this control."), 
        Localizable(false)]
		public Common.Collections.Generic.ISet<Control> ExcludedControls
		{
			get 
			{ 
				return _ExcludedControls;
			}
			set 
			{
				_ExcludedControls = value;
			}
		}
		#endregion

		#region Methods

        /// <summary>
        /// This is unused.
        /// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
		}

        /// <summary>
        /// This is the entry point for our control.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                if (PageIsReadOnly)
                {
                    foreach (Control current in Page.Controls)
                    {
                        // A failure on one top-level control is swallowed so the remaining
                        // top-level controls are still processed.
                        try
                        {
                            DisableControl(current);
                        }
                        catch
                        {

                        }
                    }
                }
                afterLoad = true;

                base.OnPreRender(e);
            }
        }

		private void DisableControl(Control control)
		{
			// An excluded control or hidden input is not disabled and its children are not
			// visited.
			if(ExcludedControls.Contains(control) || control is HtmlInputHidden)
			{
				// Ancestors may already have been disabled, because the walk handles a parent
				// before its children. Walking up to the root re-enables every container so this
				// control can still be used.
				Control parentControl = control.Parent;
				while(parentControl != null)
				{
					if(parentControl is IHierarchy2)
					{
						((IHierarchy2) parentControl).EnableControl(control);
					}
					else if(parentControl is HtmlControl)
					{
						(parentControl as HtmlControl).Disabled = false;
					}
					else if (parentControl is WebControl)
					{
						(parentControl as WebControl).Enabled = true;
					}

					parentControl = parentControl.Parent;
				}
				return;
			}

			// The attribute lookup includes inherited attributes, so subclasses of a marked type
			// also skip this generic handling and the recursion into children.
			if(control.GetType().GetCustomAttributes(typeof(InternalReadOnlyHandlingAttribute), true).Length == 0)
			{
				if(control is WebControl)
				{
					if(control is ImageButton)
					{
						ImageButton button = control as ImageButton;
						button.Enabled = false;

						// The check is case-insensitive because of ToLower, and such URLs skip the
						// file-system probe entirely.
						if (!button.ImageUrl.ToLower().StartsWith("awc.axd")) // Don't look for disabled image on AWC.AXD requested images.  They won't exist on the file system.
						{
							try
							{
								string imagePath = Page.Server.MapPath(button.ImageUrl);
								FileInfo imageFileInfo = new FileInfo(imagePath);
								// Builds the sibling file name with "-disabled" placed before the
								// extension: "save.png" becomes "save-disabled.png". The URL is
								// only swapped when that file exists on disk.
								string disabledImagePath = imageFileInfo.FullName.Replace(imageFileInfo.Extension, "-disabled" + imageFileInfo.Extension);
								if(File.Exists(disabledImagePath))
								{
									button.ImageUrl = button.ImageUrl.Replace(imageFileInfo.Extension, "-disabled" + imageFileInfo.Extension);
								}
							}
							catch
							{
							}
						}
					}
					else if(control is System.Web.UI.WebControls.Image)
					{
						System.Web.UI.WebControls.Image button = control as System.Web.UI.WebControls.Image;
						button.Enabled = false;

						if (!button.ImageUrl.ToLower().StartsWith("awc.axd")) // Don't look for disabled image on AWC.AXD requested images.  They won't exist on the file system.
						{
							try
							{
								string imagePath = Page.Server.MapPath(button.ImageUrl);
								FileInfo imageFileInfo = new FileInfo(imagePath);
								string disabledImagePath = imageFileInfo.FullName.Replace(imageFileInfo.Extension, "-disabled" + imageFileInfo.Extension);
								if(File.Exists(disabledImagePath))
								{
									button.ImageUrl = button.ImageUrl.Replace(imageFileInfo.Extension, "-disabled" + imageFileInfo.Extension);
								}
							}
							catch
							{
							}
						}
					}
					else
					{
						// Any public instance bool property named ReadOnly is set to true through
						// reflection. A ReadOnly property of another type is left alone.
						BindingFlags bindingFlags = BindingFlags.Instance;
						bindingFlags = bindingFlags | BindingFlags.Public;
						Type type = control.GetType();
						PropertyInfo property = type.GetProperty("ReadOnly");
						if(property != null)
						{
							if(property.PropertyType == typeof(bool))
							{
								type.InvokeMember("ReadOnly", bindingFlags | BindingFlags.SetProperty, null, control, new object[]{true});
							}
						}

						#region manual exclude
						// Containers, layout controls and labels stay enabled, since disabling
						// them would disable or grey out everything they hold, including excluded
						// children. They are still recursed into below.
						if(!(control is ExpandableSectionControl)
							&& !(control is VirtualWindowControl)
							&& !(control is TabHostControl)
							&& !(control is TabControl)
							&& !(control is CustomDropDownControl)
							&& !(control is DualSectionControl)
							&& !(control is AccordionControl)
							&& !(control is BreadCrumbControl)
							&& !(control is Panel)
							&& !(control is Table)
							&& !(control is TableRow)
							&& !(control is TableCell)
							&& !(control is Label))
						{
							WebControl web = control as WebControl;
							web.Enabled = false;
						}
						#endregion
					}
				}
				else if(control is HtmlControl)
				{
					// Page structure elements and div tags stay enabled; every other HTML control
					// gets the disabled attribute.
					if(!(control is HtmlMeta)
						&& !(control is HtmlLink)
						&& !(control is HtmlForm)
						&& !(control is HtmlHead)
						&& !(control is HtmlTable)
						&& !(control is HtmlTableRow)
						&& !(control is HtmlTableCell)
						&& !(control is HtmlGenericControl && (control as HtmlGenericControl).TagName.ToLower() == "div"))
					{
						HtmlControl html = control as HtmlControl;
						html.Disabled = true;
					}
				}
				else
				{
					// Controls that are neither WebControl nor HtmlControl are handled only
					// through reflection: ReadOnly is set to true and Enabled to false when each
					// exists as a bool.
					BindingFlags bindingFlags = BindingFlags.Instance;
					bindingFlags = bindingFlags | BindingFlags.Public;
					Type type = control.GetType();
					PropertyInfo property = type.GetProperty("ReadOnly");
					if(property != null)
					{
						if(property.PropertyType == typeof(bool))
						{
							type.InvokeMember("ReadOnly", bindingFlags | BindingFlags.SetProperty, null, control, new object[]{true});
						}
					}

					property = type.GetProperty("Enabled");
					if(property != null)
					{
						if(property.PropertyType == typeof(bool))
						{
							type.InvokeMember("Enabled", bindingFlags | BindingFlags.SetProperty, null, control, new object[]{false});
						}
					}
				}

				// Recursion reaches every descendant, but only through controls that are neither
				// excluded nor marked with the attribute.
				foreach(Control child in control.Controls)
				{
					DisableControl(child);
				}
			}
			else
			{
				// Attribute-marked types do their own read-only handling: only IHierarchy
				// implementers are told to become read-only, and their children are not visited
				// here.
				if(control is IHierarchy)
				{
					((IHierarchy) control).ReadOnly = true;
				}
			}
		}
		#endregion
	}
}
