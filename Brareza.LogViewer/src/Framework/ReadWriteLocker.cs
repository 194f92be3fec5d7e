using System;
using System.Threading;

namespace Brareza.LogViewer.Framework
{
	/// <summary>
	/// Hands out preallocated disposable wrappers, so taking a lock does not allocate.
	/// </summary>
	public class ReadWriteLocker : ReaderWriterLockSlim
	{
		/// <summary>
		/// There is one wrapper per mode and they are shared, so disposing one simply exits that
		/// mode on the calling thread.
		/// </summary>
		private DisposableLocker _readLock;
		private DisposableLocker _writeLock;
		private DisposableLocker _upgradeLock;

		/// <summary>
		/// Creates a new <see cref="ReadWriteLocker"/> instance using default lock recursion policy.
		/// </summary>
		public ReadWriteLocker()
		{
			InitializeLockers();
		}

		/// <summary>
		/// Creates a new <see cref="ReadWriteLocker"/> instance.
		/// </summary>
		/// <param name="recursionPolicy">One of the <see cref="LockRecursionPolicy"/> values indicating whether this lock object will support recursion.</param>
		public ReadWriteLocker( LockRecursionPolicy recursionPolicy ) : base( recursionPolicy )
		{
			InitializeLockers();
		}

		private void InitializeLockers()
		{
			_readLock = new DisposableLocker( this, LockMode.Read );
			_writeLock = new DisposableLocker( this, LockMode.Write );
			_upgradeLock = new DisposableLocker( this, LockMode.Upgradable );
		}

		/// <summary>
		/// Returns an <see cref="IDisposable"/> instance that will be tracking the read-write lock. 
		/// </summary>
		/// <param name="lockMode">The mode of a lock to use - for read, for write or upgradable for reads which may switch to write.</param>
		/// <remarks>
		/// The lock will be returned locked, so it should be released immediately after the call.
		/// </remarks>
		/// <example>
		/// Example:
		/// <code>
		/// using( locker.GetLock( LockMode.Upgradable ) )
		/// {
		///    if( this.Value &lt; 1000 )
		///    {
		///       using( locker.GetLock( LockMode.Write ) )
		///       {
		///          this.Value = 1000;
		///       }
		///    }
		/// }
		/// </code></example>
		public IDisposable GetLock( LockMode lockMode )
		{
			DisposableLocker locker;

			switch ( lockMode )
			{
				case LockMode.Write:
					locker = _writeLock;
					break;
				case LockMode.Upgradable:
					locker = _upgradeLock;
					break;
				default:
					locker = _readLock;
					break;
			}

			locker.AcquireLock();
			return locker;
		}

		/// <summary>
		/// Returns an <see cref="IDisposable"/> instance that will be tracking the read-write lock. 
		/// </summary>
		/// <param name="millisecondsTimeout">A timeout in milliseconds.</param>
		/// <param name="lockMode">The mode of a lock to use - for read, for write or upgradable for reads which may switch to write.</param>
		/// <remarks>
		/// If timeout isn't exceeded, the lock will be returned locked, so it should be released immediately after the call.
		/// </remarks>
		internal IDisposable TryGetLock( LockMode lockMode, int millisecondsTimeout )
		{
			DisposableLocker locker;

			switch ( lockMode )
			{
				case LockMode.Write:
					locker = _writeLock;
					break;
				case LockMode.Upgradable:
					locker = _upgradeLock;
					break;
				default:
					locker = _readLock;
					break;
			}

			IDisposable retLock;
			// Returns null on timeout, so callers must check the result before using it in a using
			// block.
			return locker.TryAcquireLock( millisecondsTimeout, out retLock ) ? retLock : null;
		}

		/// <summary>
		/// Implements a lock.
		/// </summary>
		class DisposableLocker : IDisposable
		{
			private readonly ReadWriteLocker _locker;
			private readonly LockMode        _mode;

			public DisposableLocker( ReadWriteLocker locker, LockMode mode )
			{
				_locker = locker;
				_mode = mode;
			}

			public void AcquireLock()
			{
				switch ( _mode )
				{
					case LockMode.Write:
						_locker.EnterWriteLock();
						break;
					case LockMode.Upgradable:
						_locker.EnterUpgradeableReadLock();
						break;
					default:
						_locker.EnterReadLock();
						break;
				}
			}

			internal bool TryAcquireLock( int millisecondsTimeout, out IDisposable locker )
			{
				switch ( _mode )
				{
					case LockMode.Write:
						locker = _locker.TryEnterWriteLock(millisecondsTimeout)? this: null;
						break;
					case LockMode.Upgradable:
						locker = _locker.TryEnterUpgradeableReadLock(millisecondsTimeout)? this: null;
						break;
					default:
						locker = _locker.TryEnterReadLock(millisecondsTimeout)? this: null;
						break;
				}
				return locker != null;
			}

			/// <summary>
			/// Must run on the thread that acquired the lock, and only once per acquisition; an
			/// extra Dispose throws from the underlying lock.
			/// </summary>
			public void Dispose()
			{
				switch ( _mode )
				{
					case LockMode.Write:
						_locker.ExitWriteLock();
						break;
					case LockMode.Upgradable:
						_locker.ExitUpgradeableReadLock();
						break;
					default:
						_locker.ExitReadLock();
						break;
				}
			}
		}
	}
}
