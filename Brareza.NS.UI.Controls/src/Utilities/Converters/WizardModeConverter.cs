using System;
using System.Resources;

namespace Brareza.NS.UI.Controls.Utilities.Converters
{
	/// <summary>
	/// Converts a string to a WizardMode value
	/// </summary>
	public class WizardModeConverter : IConverter
	{
		private string m_sFailedToConvertError = string.Empty;
		
		/// <summary>
		/// Loads the error string
		/// </summary>
		public WizardModeConverter()
		{
			//Setup the resource manager
			ResourceManager resourceManager = new Brareza.NS.Utilities.BrarezaResourceManager(typeof(ColorConverter));
			m_sFailedToConvertError = resourceManager.GetString("FailedToCreated");
		}

		/// <summary>
		/// Converts the WizardMode string to a WizardMode value
		/// </summary>
		/// <param name="strValue">Mode to convert</param>
		/// <param name="typeDest">Destination type</param>
		public object Convert(string strValue, Type typeDest)
		{
			if (typeDest != typeof(WizardMode))
			{
				// This converter was called for a non supported type, leave it up to next converter to handle it
				throw new InvalidCastException(string.Format(m_sFailedToConvertError, typeDest == null ? null : typeDest.FullName));
			}

			// What kind of mode are we dealing with here
			switch (strValue.ToLower())
			{
				case "simple":
				case "1":
					return WizardMode.Simple;

				case "advanced":
				case "2":
					return WizardMode.Advanced;

				case "edit":
				case "4":
					return WizardMode.Edit;

				default:
					throw new InvalidCastException(string.Format(m_sFailedToConvertError, strValue));
			}
		}
	}
}
