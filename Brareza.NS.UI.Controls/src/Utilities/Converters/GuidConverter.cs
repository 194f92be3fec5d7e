using System;
using System.Resources;

namespace Brareza.NS.UI.Controls.Utilities.Converters
{
	/// <summary>
	/// Converts string to Guid
	/// </summary>
	public class GuidConverter : IConverter
	{
		const string ERR_FailedToConvert = "FailedToConvert";
		private string m_errFailedToConvert = string.Empty;
		
		
		public GuidConverter()
		{
			// Setup the resource manager
			ResourceManager resourceManager = new Brareza.NS.Utilities.BrarezaResourceManager(typeof(GuidConverter));
			m_errFailedToConvert = resourceManager.GetString(ERR_FailedToConvert);
		}

		/// <summary>
		/// Converts the given string to a System.Guid object
		/// </summary>
		/// <param name="strValue">String to convert</param>
		/// <param name="typeDest">What type to convert into</param>
		/// <returns>Returns the converted value into an object of given type</returns>
		public object Convert(string strValue, Type typeDest)
		{
			if (typeDest != typeof(Guid))
			{
				// This converter was called for a non supported type, leave it up to next converter to handle it
				throw new InvalidCastException(string.Format(m_errFailedToConvert, typeDest == null ? null : typeDest.FullName));
			}

			// Convert a string to a guid instance
			return new Guid(strValue);
		}
	}
}
