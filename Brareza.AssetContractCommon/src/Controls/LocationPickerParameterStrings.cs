using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Controls
{
    /// <summary>
    ///  Contains the strings localized in the specified language pack.
    /// </summary>
    public class LocationPickerParameterStrings : BrarezaResourceManager
    {
        /// <summary>
        /// Gets the value of the parameter for the LocationPickerParameter class
        /// </summary>
        public string DISPLAYSTRING
        {
            get { return GetString("displaystring"); }
        }

        /// <summary>
        /// Creates an instance of <see cref="LocationPickerParameterStrings">LocationPickerParameterStrings</see>.
        /// </summary>
        public LocationPickerParameterStrings() : base(typeof(LocationPickerParameter))
        {
        }
    }
}
