namespace Brareza.AssetContractCommon.Controls.Adapters
{
    using Brareza.Common;
    using Brareza.AssetContractCommon.Interfaces;
    using Brareza.AssetContractCommon.Controls.Pickers;

	/// <summary>
	/// Presents the obsolete resource picker as an IPicker.
	/// </summary>
	public class ResourcePickerAdapter : IPicker
	{
		private readonly ResourcePickerCtrlEx_Obsolete m_picker;

		public ResourcePickerAdapter(ResourcePickerCtrlEx_Obsolete picker)
		{
			m_picker = picker;
		}

		public GuidCollection SelectedItems
		{
			get { return m_picker.SelectedGuids; }
		}
	}
}
