using System;
using System.Security.Permissions;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// Indicates the type of a package.
	/// </summary>
	[Serializable]
	public enum PackageType
	{
		/// <summary>A package with an unknown type. This is the default value of the PackageType property</summary>
		Unknown=0,
		/// <summary>The package targets WinTel platforms running Windows.</summary>
		Win32=1,
		/// <summary>The package targets Unix platforms</summary>
		Unix=2,
		/// <summary>The package is an SMS package</summary>
		Sms=3,
		/// <summary>The package targets Macintosh platforms</summary>
		Mac=4,
		Transfer=5,
	}
}
