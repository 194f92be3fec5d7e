using System.Diagnostics.CodeAnalysis;

namespace Brareza.NS.Hosting
{
	/// <summary>
	/// OnRequestAdditionalTimeDelegate
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1003", Justification = "Breaking change to fix.")]
	public delegate void OnRequestAdditionalTimeDelegate(object sender, RequestAdditionalTimeEventArgs e);
}
