using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using Brareza.Common.Collections.Generic;
using Brareza.NS.Configuration.Constructs;

namespace Brareza.NS.Configuration
{
	/// <summary>
	/// Defines the watcher for a ConfigurationSetting.
	/// </summary>
	public class ConfigurationSettingWatcher : IDisposable
	{
		#region Instance Data

		internal ConfigurationSettingWatcher( object value )
		{
			_value = value;
		}

		/// <summary>
		/// Backing field for the Value property.
		/// </summary>
		private object _value;

		/// <summary>
		/// The version that is cached against the setting, the version is checked against the database on demand.
		/// </summary>
		private long _cversion;

		/// <summary>
		/// The notified version.
		/// </summary>
		private long _nversion;

		/// <summary>
		/// The notified count.
		/// </summary>
		private volatile int _ncount;

		/// <summary>
		/// The change handlers.
		/// </summary>
		private readonly Set< ConfigurationSettingEventHandler > _changeHandlers = new Set< ConfigurationSettingEventHandler >( 1 );

		#endregion

		#region Public API

		/// <summary>
		/// Gets the value that the watcher is watching.
		/// </summary>
		/// <value>The value.</value>
		public object Value
		{
			get
			{
				return _value;
			}
		}

		#endregion
		#region Loader methods

		internal void Reset()
		{
			// Clear the value and also notify the watchers of the value being reset.
			_value = null;
			// Runs after the value is cleared, so a subscriber that reads Value during its reset
			// sees null.
			ResetSubscribers();
		}

		/// <summary>
		/// Resets the subscribers.
		/// </summary>
		internal void ResetSubscribers()
		{
			// If we have no subscribers, nothing to notify them about.
			var subscribers = ExtractSubscribers();
			if( subscribers == null || subscribers.Length == 0 ) return;

			foreach( var subscriber in subscribers )
			{
				// Only handlers whose target is an IConfigurationSettingWatcher are reset. Static
				// handlers have a null Target and are skipped.
				var watcher = subscriber.Target as IConfigurationSettingWatcher;
				if( watcher != null ) watcher.Reset();
			}
		}

		/// <summary>
		/// Determines whether we have subscribers.
		/// </summary>
		/// <returns><c>true</c> if we have subscribers; otherwise, <c>false</c>.</returns>
		internal bool HaveSubscribers
		{
			get
			{
				return _changeHandlers != null;
			}
		}

		/// <summary>
		/// Gets or sets the checked version of the watcher.
		/// </summary>
		/// <value>The checked version.</value>
		internal long CheckedVersion
		{
			[DebuggerStepThrough]
			get
			{
				// Atomic read pairs with the atomic write in the setter, so 64-bit access is never
				// torn.
				return Interlocked.Read( ref _cversion );
			}
			[DebuggerStepThrough]
			set
			{
				Interlocked.Exchange( ref _cversion, value );
			}
		}

		/// <summary>
		/// Gets the notified version of the watcher.
		/// </summary>
		/// <value>The notified version.</value>
		internal long NotifiedVersion
		{
			[DebuggerStepThrough]
			get
			{
				return Interlocked.Read( ref _nversion );
			}
		}

		/// <summary>
		/// Gets the notified count of the watcher.
		/// </summary>
		/// <value>The notified count.</value>
		internal long NotifiedCount
		{
			[DebuggerStepThrough]
			get
			{
				return _ncount;
			}
		}

		/// <summary>
		/// Extracts the subscribers.
		/// </summary>
		/// <returns>The subscribers.</returns>
		internal ConfigurationSettingEventHandler[] ExtractSubscribers()
		{
			lock( _changeHandlers )
			{
				// Returns null rather than an empty array when there are no handlers, so callers
				// must check for null.
				return _changeHandlers.Count > 0 ? _changeHandlers.ToArray() : null;
			}
		}

		/// <summary>
		/// Determines whether handler is subscribed to changed.
		/// </summary>
		/// <param name="handler">The handler.</param>
		/// <returns><c>true</c> if subscribed; otherwise, <c>false</c>.</returns>
		internal bool IsSubscribed( ConfigurationSettingEventHandler handler )
		{
			lock( _changeHandlers )
			{
				return _changeHandlers.Count > 0 && _changeHandlers.Contains( handler );
			}
		}

		#endregion

		#region Loader methods

		/// <summary>
		/// Notifies the change.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="args">The <see cref="Brareza.NS.Configuration.ConfigurationSettingEventArgs"/> instance containing the event data.</param>
		internal void NotifyChange( object owner, ConfigurationSettingEventArgs args )
		{
			// Set notified version to that which we are about to notify, so we know what version we have been notified on .
			_value = args.Value;
			// The 64-bit version is written atomically so NotifiedVersion never reads a torn value
			// on 32-bit processes.
			Interlocked.Exchange( ref _nversion, args.Version );

			// Store the number of subscribers we are about to notify.
			var subscribers = _changeHandlers != null ? ExtractSubscribers() : null;
			// Records how many handlers this notification reaches. With three subscribers this is
			// 3, and with none it is 0.
			_ncount = subscribers != null ? subscribers.Length : 0;

			// If we have no subscribers, nothing to notify them about.
			if( _ncount == 0 ) return;

			// For all subscribers now notify them, trapping any exceptions so we don't break the loop.
			for( int i = 0; i < _ncount; i++ )
			{
				try
				{
					// Handlers run from a snapshot taken under the lock, so subscribing or
					// unsubscribing during this loop does not change this pass, and a handler can
					// call add or remove without blocking on the lock.
					subscribers[ i ]( owner, args );
				}
				catch( ThreadAbortException )
				{
					// A thread abort is passed on rather than traced as a listener failure.
					throw;
				}
				catch( Exception e )
				{
					// Any other failure is traced and the loop moves on, so one failing listener
					// does not stop the rest being told.
					Trace.WriteLine( e );
				}
			}
		}
		#endregion

		#region Events

		/// <summary>
		/// Occurs when the setting has changed.
		/// </summary>
		public event ConfigurationSettingEventHandler OnChanged
		{
			add
			{
				// Null handlers are ignored, so the set never holds null.
				if( value == null )
					return;

				lock( _changeHandlers )
				{
					_changeHandlers.Add( value );
				}
			}
			remove
			{
				if( value == null )
					return;

				lock( _changeHandlers )
				{
					_changeHandlers.Remove( value );
				}
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		#endregion

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose( bool disposing )
		{
			lock( _changeHandlers )
			{
				// Cleared under the same lock as add and remove. Any later notification finds no
				// subscribers.
				_changeHandlers.Clear();
			}
		}
	}
}
