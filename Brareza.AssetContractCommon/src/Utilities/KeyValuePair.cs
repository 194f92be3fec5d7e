using System;


namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// Serializable pair of a string key and a string value.
	/// </summary>
	[Serializable]
	public class KeyValuePair
	{
		/// <summary>
		/// Fields are public and plain so the pair serializes with both key and value.
		/// </summary>
		public string Key;
		public string Value;

		public KeyValuePair() {}

		public KeyValuePair(string InputKey, string InputValue)
		{
			Key = InputKey;
			Value = InputValue;
		}
	}
}
