/*
 * Contract for a disposable object that exposes one WMI ManagementScope through a read-only
 * property.
 */
using System.Management;

namespace Brareza.Diagnostics.RemoteControl
{
	public interface IWin32RemoteManagementScope : System.IDisposable
	{
		ManagementScope Scope { get; }
	}
}
