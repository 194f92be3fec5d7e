/*
 * Control contract with two argument-less operations, Apply and Cancel.
 */
using System;

namespace Brareza.NS.UI
{
	[Obsolete("This interface will be made internal to the platform.")]
	public interface IResourceDiscoveryControl
	{
		void Apply();
		void Cancel();
	}
}
