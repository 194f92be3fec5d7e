/*
 * Converts a string to a Guid for the UI converter interface and rejects any other target type
 * with a localized message.
 */
using System;
using System.Text;
using System.Resources;
using Brareza.NS.UI.Controls.Utilities.Converters;

namespace Brareza.SV.Converters
{
	public class GuidConverter: IConverter
	{
		private const string ERR_FailedToConvert = "FailedToConvert";
		private string m_errFailedToConvert = string.Empty;

		public GuidConverter()
		{
			ResourceManager rmLocal = new Brareza.NS.Utilities.BrarezaResourceManager(typeof (GuidConverter));
			// The FailedToConvert text is loaded once per instance and used as a format string
			// with the target type's full name.
			m_errFailedToConvert = rmLocal.GetString (ERR_FailedToConvert);
		}

		public object Convert(string str, Type typeDest)
		{
			if (typeDest != typeof (Guid))
			{
				throw new InvalidCastException (string.Format (m_errFailedToConvert, typeDest.FullName));
			}

			return new Guid (str);
		}
	}
}
