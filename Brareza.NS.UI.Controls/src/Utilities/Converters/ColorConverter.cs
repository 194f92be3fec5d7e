using System;
using System.Drawing;
using System.Resources;

namespace Brareza.NS.UI.Controls.Utilities.Converters
{
	/// <summary>
	/// Converts an html color code to a Color.
	/// </summary>
	public class ColorConverter : IConverter
	{
		private string m_sFailedToConvertError = string.Empty;

		/// <summary>
		/// Standard constructor, loads resources in order to be language independent
		/// </summary>
		public ColorConverter()
		{
			//Setup the resource manager
			ResourceManager resourceManager = new Brareza.NS.Utilities.BrarezaResourceManager(typeof(ColorConverter));
			m_sFailedToConvertError = resourceManager.GetString("FailedToCreated");
		}
		/// <summary>
		/// Converts the color code to a valid color object
		/// </summary>
		/// <param name="strValue">Colorcode to convert</param>
		/// <param name="typeDest">Destination type</param>
		/// <returns>An object of type Color</returns>
		public object Convert(string strValue, Type typeDest)
		{
			if (typeDest != typeof(Color))
			{
				// This converter was called for a non supported type, leave it up to next converter to handle it
				throw new InvalidCastException(string.Format(m_sFailedToConvertError, typeDest == null ? null : typeDest.FullName));
			}

			return ColorTranslator.FromHtml(strValue);
		}
	}
}
