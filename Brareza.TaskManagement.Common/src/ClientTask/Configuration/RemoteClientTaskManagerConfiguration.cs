/*
 * Holds one remoteClientTaskManager setting, the maximum number of task instances per machine, and
 * notifies subscribers when it is reloaded. FromXml reads the attribute, compares it with the
 * current value and records a ChangedSettingsType flag, then after optional profile logging raises
 * OnLoadSettingsChanged. ToXml writes the value back under a remoteClientTaskManager element in
 * the invariant culture. The event accessors update the shared delegate field without a lock.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Configuration
{
	/// <summary>
	/// Represents the remoteClientTaskManager configuration node.
	/// </summary>
	public class RemoteClientTaskManagerConfiguration : IEquatable<RemoteClientTaskManagerConfiguration>
	{
		#region Server/client's settings changed event notification

		internal delegate void OnLoadSettingsChangedDelegate( object sender, ChangedSettingsType settingsType );

		internal event OnLoadSettingsChangedDelegate OnLoadSettingsChanged
		{
			// Lock-free subscribe: combine onto a snapshot and retry until CompareExchange
			// confirms no other thread swapped the field meanwhile; if two threads add at once,
			// the loser sees a new current, loops and combines onto the winner's list, so neither
			// handler is lost.
			add
			{
				OnLoadSettingsChangedDelegate current;

				do
				{
					current = _onLoadSettingsChanged;
					OnLoadSettingsChangedDelegate newValue = ( OnLoadSettingsChangedDelegate ) Delegate.Combine( current, value );
					if( current == Interlocked.CompareExchange( ref _onLoadSettingsChanged, newValue, current ) )
						break;
				} while( true );
			}
			remove
			{
				OnLoadSettingsChangedDelegate current;

				do
				{
					current = _onLoadSettingsChanged;
					OnLoadSettingsChangedDelegate newValue = ( OnLoadSettingsChangedDelegate ) Delegate.Remove( current, value );
					if( current == Interlocked.CompareExchange( ref _onLoadSettingsChanged, newValue, current ) )
						break;
				} while ( true );
			}
		}

		[Flags]
		internal enum ChangedSettingsType
		{
			None = 0,
			MaxTaskInstancesPerMachine = 1
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets Max task instances per machine.
		/// </summary>
		public int MaxTaskInstancesPerMachine
		{
			get { return m_maxTaskInstancesPerMachine; }
			set { m_maxTaskInstancesPerMachine = value; }
		}

		#endregion

		#region Member Variables

		protected volatile int m_maxTaskInstancesPerMachine;

		private OnLoadSettingsChangedDelegate _onLoadSettingsChanged;

		#endregion

		#region Methods

		public void FromXml( XmlNode node )
		{
			ChangedSettingsType changedSettingTypes = ChangedSettingsType.None;

			XmlNode remoteClientTaskManagerNode = XmlNodeHelper.SelectSingleNode( "remoteClientTaskManager", node );

			int maxTaskInstancesPerMachine = remoteClientTaskManagerNode.GetAttrInt( "maxTaskInstancesPerMachine" );
			// Only a differing value sets the flag; reparsing identical XML leaves
			// changedSettingTypes at None.
			if( m_maxTaskInstancesPerMachine != maxTaskInstancesPerMachine )
			{
				m_maxTaskInstancesPerMachine = maxTaskInstancesPerMachine;
				changedSettingTypes |= ChangedSettingsType.MaxTaskInstancesPerMachine;
			}

			bool loading = BaseXmlConfigurationObject.IsLoading;

			if( SellarixLog.IsProfile )
			{
				// log configuration settings
				SellarixLog.ReportProfile(
					"[" + GetType().Name + "] Configuration " + ( loading ? "loaded" : "parsed" ) + ":" +
					"\n max task instances per machine=" + m_maxTaskInstancesPerMachine +
					",\n changed settings:" + changedSettingTypes );
			}

			// Notify the subscribers about the changed settings
			if( ( !loading && changedSettingTypes == ChangedSettingsType.None ) || _onLoadSettingsChanged == null )
				return;

			// Reached when something changed, or on any load while IsLoading is true even with no
			// change, and only if a handler is attached; e.g. a reparse with the same value
			// returned early above, but a load with the same value notifies with None.
			try
			{
				_onLoadSettingsChanged( this, changedSettingTypes );
			}
			catch( ThreadAbortException )
			{
				// Thread aborts and shutdown exceptions propagate; any other handler failure is
				// logged and swallowed so FromXml still completes.
				throw;
			}
			catch( Exception x )
			{
				if( x.IsShutdownException() )
					throw;

				SellarixLog.ReportErrorWithSource( GetType().Name, SellarixLog.ExceptionMessage( "Failed to notify subscribers about changed settings", x ) );
			}
		}

		public void ToXml( XmlWriter wr )
		{
			using ( new ElementWriter( wr, "remoteClientTaskManager" ) )
			{
				wr.WriteAttributeString( "maxTaskInstancesPerMachine", m_maxTaskInstancesPerMachine.ToString( CultureInfo.InvariantCulture ) );
			}
		}

		public bool Equals( RemoteClientTaskManagerConfiguration other )
		{
			if( other == null )
				return false;

			if( ReferenceEquals( this, other ) )
				return true;

			// Only the stored setting is compared; attached event handlers play no part in
			// equality.
			return m_maxTaskInstancesPerMachine == other.m_maxTaskInstancesPerMachine;
		}

		#endregion
	}
}
