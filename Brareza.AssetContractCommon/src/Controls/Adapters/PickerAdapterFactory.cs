namespace Brareza.AssetContractCommon.Controls.Adapters
{
    using Brareza.AssetContractCommon.Interfaces;
		
	/// <summary>
	/// This class implements a factory pattern for creating picker adapters
	/// </summary>
	public class PickerAdapterFactory
	{
		/// <summary>
		/// No Arg constructor 
		/// </summary>
		public PickerAdapterFactory()
		{}

        /// <summary>
        /// Creates the picker adapter.
        /// If you want to create a pickeradapter from a observer picker which is of a different control type
        /// ,then you can use this function to create the adapter and wrap the picker inside it.
        /// </summary>
        /// <param name="picker">The picker.</param>
        /// <returns>the picker adapter</returns>
        public static IPicker CreatePickerAdapter(object picker)
        {
            IPicker adapter = null;
            // Objects that already implement IPicker are returned as they are. The obsolete
            // resource picker gets wrapped in an adapter. Any other object, or null, gives back
            // null, so callers must check the result.
            if (picker is IPicker)
            {
                adapter = picker as IPicker;
            }
            else if (picker is Brareza.AssetContractCommon.Controls.Pickers.ResourcePickerCtrlEx_Obsolete)
            {
                adapter = new ResourcePickerAdapter(picker as Brareza.AssetContractCommon.Controls.Pickers.ResourcePickerCtrlEx_Obsolete);
            }
            return adapter;
        }
	}	
}
