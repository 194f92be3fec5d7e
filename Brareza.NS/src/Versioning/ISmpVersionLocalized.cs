namespace Brareza.NS.Versioning
{
	/// <summary>
	/// Summary description for ISmpVersionLocalized.
	/// </summary>
	public interface ISmpVersionLocalized : ISmpVersion
	{
		/// <summary>
		/// Adds a display name to the version data.
		/// </summary>
		string	Name			{ get; }
	}
}
