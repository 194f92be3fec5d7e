using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Brareza.NS.UI.DataProviders;
using Brareza.AssetContractCommon.Controls.Pickers;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
	/// <summary>
	/// Wraps the CollectionPicker class so we can use it with new .NET attributes
	/// </summary>
	[Guid("DF829D36-A9A2-4B0B-BD48-B5BEF64DE6D2")]
	public class FilterSelector : GenericItemPicker
	{
		#region Private Fields

		BrarezaResourceManager m_ResMgr = new BrarezaResourceManager( typeof( Brareza.AssetContractCommon.Controls.Pickers.FilterSelector ) );

		#endregion

		protected override Type DataProviderType
		{
			get
			{
				return typeof(CollectionSelectorProvider);
			}
		}

		/// <summary>
		/// No provider state is passed to CollectionSelectorProvider.
		/// </summary>
		protected override string DataProviderStateString
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the label displayed above the picker.
		/// </summary>
		/// <value></value>
		/// Defaults to "Select Items" if SingleSelect is false or "Select Item"
		/// if SingleSelect is true.
		public override string PickerLabel
		{
			get
			{
				// An empty or null label falls back to the localized default, so assigning an
				// empty string restores the default.
				if( string.IsNullOrEmpty( m_PickerLabel ) )
				{
					return SingleSelect ? m_ResMgr.GetString( "txt_selectitem" ) : m_ResMgr.GetString( "txt_selectitems" );
				}

				return m_PickerLabel;
			}
			set
			{
				m_PickerLabel = value;
			}
		}

		protected override string NoItemSelectedLinkText
		{
			get
			{
				// Read-only pickers show a "no item selected" text instead of an invitation to
				// select.
				return ReadOnly ? m_ResMgr.GetString( "txt_noitemselected" ) :
					(SingleSelect ? m_ResMgr.GetString("txt_selectitem") : m_ResMgr.GetString("txt_selectitems"));
			}
		}

		//To go around the bug in the CollectionPicker class while setting its
		//PickerLabel default value, we use this field here. 
		private string m_PickerLabel = string.Empty;
	}
}
