/*
 * Disposable lock whose Enter returns a token per entry; one overload adds delay and unstuck
 * arguments.
 */
using System;
using Brareza.LogViewer.Framework;

namespace Brareza.LogViewer.Transform
{
	public interface ILogViewLocker : IDisposable
	{
		IDisposable Enter		(LockMode mode);
		IDisposable Enter		(LockMode mode, int delay, bool unstuck);
	}
}
