using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Marks an item that hands client configuration to agents.
	/// </summary>
	[Guid("9C0A6B7E-3B52-4C0D-8D39-6F1E2A7C5B40")]
	public interface IItemClientConfigSource
	{
	}
}
