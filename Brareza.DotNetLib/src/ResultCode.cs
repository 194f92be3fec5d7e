namespace Brareza.DotNetLib
{
	/// <summary>
	/// Result of a request served over the old ServeRequest path.
	/// </summary>
	internal enum ResultCode
	{
		Failed = -1
	}
}
