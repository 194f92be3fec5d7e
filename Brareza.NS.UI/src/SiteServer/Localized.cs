using System;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls;

namespace Brareza.NS.UI.SiteServer
{
	/// <summary>
	/// Summary description for Localized.
	/// </summary>
	[Guid("703681a2-b1e9-4e23-9688-458517ff8cc8")]
	internal class Localized
	{
		/// <summary>
		/// Has no members, so creating one has no effect.
		/// </summary>
		public Localized()
		{
		}
	}
}
