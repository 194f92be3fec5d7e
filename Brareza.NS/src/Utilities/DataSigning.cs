namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Block encrypted in place of empty data (FIPS keys cannot encrypt nothing); decrypting it gives empty data again.
	/// </summary>
	internal static class DataSigning
	{
		public const string ZeroDataDefBlock = "<ZeroDataDefBlock/>";
	}
}
