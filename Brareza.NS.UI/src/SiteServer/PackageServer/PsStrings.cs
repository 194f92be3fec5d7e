using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.UI.SiteServer.PackageServer
{
	/// <summary>
	/// Holder type for the package server resource strings.
	/// </summary>
	[Guid("e7f058e7-b915-4aa5-8962-0524c690f7e2")]
	internal class PsStrings
	{
		public PsStrings()
		{
		}
	}
}
