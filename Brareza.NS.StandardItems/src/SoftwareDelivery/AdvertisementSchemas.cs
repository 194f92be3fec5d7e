using Brareza.NS.StandardItems;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// Summary description for AdvertisementSchemas.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("f35857ca-8916-4fc7-b643-33a8b0d8474d")]
	class AdvertisementSchemas
	{
		/// <summary>
		/// Holds no state and no members; the constructor exists only so the type can be
		/// instantiated.
		/// </summary>
		public AdvertisementSchemas()
		{
		}
	}
}
