using System;

namespace Brareza.NS.Versioning
{
	/// <summary>
	/// Summary description for ISmpVersion.
	/// </summary>
	public interface ISmpVersion
	{
		/// <summary>
		/// Product and plugin guids identify what the version string applies to.
		/// </summary>
		Guid	ProductGuid		{ get; }
		Guid	PluginGuid		{ get; }
		int		Type			{ get; }
		string	Version			{ get; }
	}
}
