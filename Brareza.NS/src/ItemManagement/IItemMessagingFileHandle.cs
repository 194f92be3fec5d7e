using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("32842F9A-8BF2-4fca-81A4-78BB7149CB25")]
	public interface IItemMessagingFileHandle
	{
		/// <summary>
		/// Process a file regardless of whether the item is enabled
		/// </summary>
		void OnFHMessage( string path );

		/// <summary>
		/// Process a file only if the item is disabled
		/// </summary>
		void OnFHMessageToDisabledItem( string path );

		/// <summary>
		/// determines whether the class will receive the message
		/// only if the item is enabled,
		/// or regardless of whether the item is enabled
		/// </summary>
		bool FHEnabled { get; }
	}
}
