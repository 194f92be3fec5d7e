namespace Brareza.DotNetLib.Logging
{
	/// <summary>
	/// Severity of a report; the values are SellarixLog's severity bits.
	/// </summary>
	internal enum SellarixLoggingLevel
	{
		Error = 1,
		Warning = 2,
		Info = 4,
		Trace = 8,
		Debug = 16
	}
}
