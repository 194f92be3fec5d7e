/*
 * Serializable commit delegate whose event arguments carry the delegate itself and an
 * IDataLoaderConnection.
 */
using System;

namespace Brareza.NS.ResourceManagement.Data
{
	/// <summary>
	/// Summary description for CommitEvent.
	/// </summary>
	[Serializable]
	public delegate void CommitEventHandler(
		object twoPhaseLoader,
		ICommitEventArgs eventArgs);

	public interface ICommitEventArgs
	{
		CommitEventHandler CommitDelegate
		{ get; }

		IDataLoaderConnection Connection
		{ get; }
	}
}
