using System;
using System.ComponentModel.Design;
using System.Drawing.Design;

using System.Collections;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

using Brareza.Common.UI.Controls;

namespace Brareza.Common.UI.UITypeEditors
{
	/// <summary>
	/// Modal editor for localization bindings.
	/// </summary>
	[Guid("3BBB786A-9D1F-45a7-8D7B-3C71DD3CB853")]
	public class LocalizationBindingEditor : UITypeEditor
	{
		/// <summary>
		/// Creates a new instance of the LocalizationBindingEditor class.
		/// </summary>
		public LocalizationBindingEditor()
		{
		}

		/// <summary>
		/// Overrides UITypeEditor.GetEditStyle; the editor shows a modal dialog.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// Overrides UITypeEditor.EditValue.
		/// </summary>
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value) 
		{
			// A null value is accepted so bindings can be created from scratch.
			if ( value is LocalizationBinding[] || value == null )
			{
				// try to grab a reference to the design host
				IDesignerHost host = (IDesignerHost)provider.GetService(typeof(IDesignerHost));

				try 
				{
					// attempt to get the design for our root component
					IDesigner designer = host.GetDesigner(host.RootComponent);

					// find our string localization service(s)
					ArrayList list = new ArrayList();
					// Every component in the root designer's container that implements
					// IStringLocalizationService is offered to the dialog.
					foreach(System.ComponentModel.IComponent comp in designer.Component.Site.Container.Components)
					{
						IStringLocalizationService ls = comp as IStringLocalizationService;
						if ( ls != null )
							list.Add(ls);
					}
					IStringLocalizationService[] lservices = (IStringLocalizationService[])list.ToArray(typeof(IStringLocalizationService));

					// show the popup
					ComponentPropertySelectionForm popup = new ComponentPropertySelectionForm(designer, lservices);
					popup.Bindings = (LocalizationBinding[])value;
					IUIService uis = (IUIService)provider.GetService(typeof(IUIService));

					// if user commited changes, update the value
					if(uis.ShowDialog(popup) == System.Windows.Forms.DialogResult.OK) 
					{
						return popup.Bindings;
					}
				} 
				catch( System.Exception ) 
				{

				} 
			} 
			// see if we have gotten the wrong version of our LocalizationBinding[] array
			else
			{
				Type t = value.GetType();

				// A value whose type name matches but is not this type comes from another loaded
				// copy of the assembly; the edit is handed to an instance created from that copy.
				if ( t.AssemblyQualifiedName == typeof(LocalizationBinding[]).AssemblyQualifiedName )
				{
					Type realType = t.Assembly.GetType(typeof(LocalizationBindingEditor).FullName, false);
					UITypeEditor editor = (UITypeEditor)Activator.CreateInstance(realType);
					return editor.EditValue(context, provider, value);
				}
			}

			return value;
		}
	}
}
