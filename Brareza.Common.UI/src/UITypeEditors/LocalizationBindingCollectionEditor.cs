using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Collections.ObjectModel;
using System.Collections;
using System.Runtime.InteropServices;

namespace Brareza.Common.UI.UITypeEditors
{
	/// <summary>
	///	Editor to capture a Collection of Localizations
	/// </summary>
	[GuidAttribute("02A9D144-9D57-4819-A405-617754A7EAA9")]
	public class LocalizationBindingCollectionEditor : UITypeEditor
	{
        public LocalizationBindingCollectionEditor()
        {
        }

		# region Overrides
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// Opens a modal form listing every IStringLocalizationService on the design surface, and
		/// returns the edited bindings only when the dialog ends with OK.
		/// </summary>
		public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
		{
			// MUST HAVE A VALID OBJECT TO EDIT
			if( value is LocalizationBindingCollection || value == null )
			{
				IDesignerHost host = (IDesignerHost)provider.GetService( typeof( IDesignerHost ) );
				try
				{
					// We'll create the UI, with the possible containers to be dropped into
					IDesigner designer = host.GetDesigner( host.RootComponent );

					ArrayList stringLocalizationProviders = new ArrayList();
					// Only components that implement IStringLocalizationService are offered as
					// providers; an empty surface yields an empty array.
					foreach( IComponent component in designer.Component.Site.Container.Components )
					{
						IStringLocalizationService component2 = component as IStringLocalizationService;
						if( component2 != null )
						{
							stringLocalizationProviders.Add( component2 );
						}
					}
					IStringLocalizationService[] stringLocalizationService = (IStringLocalizationService[])stringLocalizationProviders.ToArray( typeof( IStringLocalizationService ) );
					
					LocalizationBindingCollectionForm form = new LocalizationBindingCollectionForm( designer, stringLocalizationService );
					form.Bindings = (LocalizationBindingCollection)value;

					// Get the container for popup values
					IUIService uiService = (IUIService)provider.GetService( typeof( IUIService ) );

					// If the user didn't click cancel, use our new values
					if( uiService.ShowDialog( form ) == DialogResult.OK )
					{
						value = form.Bindings;
					}
				}
				catch( Exception )
				{
					// for now, if its a problem, just return the original value
					return value; 
				}
			}

			return value;
		}

		# endregion
	}
}
