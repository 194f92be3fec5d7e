/*
 * Tickle service settings, a TCP port and an interval, read from and written to a "tickleService"
 * element. Subscribers are told which settings changed. FromXml compares the parsed values with
 * the current ones, records the differences as flags, and logs a profile line. It then raises
 * OnLoadSettingsChanged when something changed or the base configuration is loading. The fields
 * are volatile and the event adds and removes handlers without locks, so other threads may use
 * properties and subscriptions during a reload.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Tickle
{
	public class TickleServiceConfiguration
	{
		#region ChangedSettingsType

		/// <summary>
		/// Flags let one notification report both settings. For example, both changing gives 0x03,
		/// while None during a load means nothing differed.
		/// </summary>
		[Flags]
		internal enum ChangedSettingsType
		{
			None = 0,
			TickleTcpPort = 0x01,
			TickleIntervalMSec = 0x02
		}

		#endregion

		#region Fields

		/// <summary>
		/// Defaults used until FromXml runs: port 50123 and a 30000 ms interval.
		/// </summary>
		private volatile int _tickleTcpPort = 50123;
		private volatile int _tickleIntervalMSec = 30000;

		#endregion

		#region Construction and Destruction

		public TickleServiceConfiguration()
		{
		}

		#endregion

		#region Instance methods

		#region Public members

		#region Properties

		public int TickleTcpPort
		{
			get { return _tickleTcpPort; }
			set { _tickleTcpPort = value; }
		}

		public int TickleIntervalMSec
		{
			get { return _tickleIntervalMSec; }
			// Values below 5000 are raised to 5000, so 1000 becomes 5000. The port setter stores
			// any value.
			set { _tickleIntervalMSec = Math.Max(value, 5000); }
		}
				
		#endregion

		#region Methods

		public void ToXml(XmlTextWriter wr)
		{
			// The element name matches the one FromXml selects, so written output can be read back
			// from its parent node.
			using (new ElementWriter(wr, "tickleService"))
			{
				wr.WriteAttributeString("tcpPort", _tickleTcpPort.ToString(CultureInfo.InvariantCulture));
				wr.WriteAttributeString("intervalMSec", _tickleIntervalMSec.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Parses the "tickleService" child of the given node into a new instance. No handler is
		/// subscribed yet, so only the log line can follow.
		/// </summary>
		public static TickleServiceConfiguration Create(XmlNode node)
		{
			var instance = new TickleServiceConfiguration();
			instance.FromXml(node);
			return instance;
		}

		#endregion

		#endregion

		#endregion

		#region Event handling

		internal delegate void OnLoadSettingsChangedDelegate(
			object sender, ChangedSettingsType settingsType);
		private OnLoadSettingsChangedDelegate _onLoadSettingsChanged;

		internal event OnLoadSettingsChangedDelegate OnLoadSettingsChanged
		{
			add
			{
				// Compare-and-swap loop. It combines the handler with the current list and
				// publishes only if no other thread replaced the field in between. Otherwise it
				// retries with the value the swap returned.
				OnLoadSettingsChangedDelegate oldValue = _onLoadSettingsChanged;
				OnLoadSettingsChangedDelegate comparand;
				OnLoadSettingsChangedDelegate newValue;
				do
				{
					comparand = oldValue;
					newValue = (OnLoadSettingsChangedDelegate)
						Delegate.Combine(comparand, value);
					oldValue = Interlocked.CompareExchange(
						ref _onLoadSettingsChanged, newValue, comparand);
				} while ((object)oldValue != (object)comparand);
			}
			remove
			{
				// Same retry loop, using Delegate.Remove. Removing a handler that is not
				// subscribed leaves the list unchanged.
				OnLoadSettingsChangedDelegate oldValue = _onLoadSettingsChanged;
				OnLoadSettingsChangedDelegate comparand;
				OnLoadSettingsChangedDelegate newValue;
				do
				{
					comparand = oldValue;
					newValue = (OnLoadSettingsChangedDelegate)
						Delegate.Remove(comparand, value);
					oldValue = Interlocked.CompareExchange(
						ref _onLoadSettingsChanged, newValue, comparand);
				} while ((object)oldValue != (object)comparand);
			}
		}

		#endregion

		#region Overridden methods

		#region Serialization

		public void FromXml(XmlNode itemElem)
		{
			ChangedSettingsType changedSettings = ChangedSettingsType.None;
			// Each setting sets a flag only when it differs from the current field. For example,
			// reading port 50123 with interval 10000 against the defaults gives TickleIntervalMSec
			// alone.
			XmlNode node = XmlNodeHelper.SelectSingleNode("tickleService", itemElem);
			//TickleTcpPort
			int tickleTcpPort = node.GetAttrInt("tcpPort");
			if (_tickleTcpPort != tickleTcpPort)
			{
				_tickleTcpPort = tickleTcpPort;
				changedSettings |= ChangedSettingsType.TickleTcpPort;
			}
			//TickleIntervalMSec
			int tickleIntervalMSec =
				Math.Max(node.GetAttrInt("intervalMSec"),
				5000);
			if (_tickleIntervalMSec != tickleIntervalMSec)
			{
				_tickleIntervalMSec = tickleIntervalMSec;
				changedSettings |= ChangedSettingsType.TickleIntervalMSec;
			}
			//log
			bool isLoading = BaseXmlConfigurationObject.IsLoading;
			if (SellarixLog.IsProfile)
			{
				SellarixLog.ReportProfile(
					"[" + GetType().Name + "] Configuration " + (isLoading ? "loaded" : "parsed") + ":\n" +
					" tickle server tcp port=" + _tickleTcpPort + ",\n" +
					" tickle interval MSec=" + _tickleIntervalMSec + ",\n" +
					" changed settings:" + changedSettings);
			}
			//notify subscribers
			if (isLoading || changedSettings != ChangedSettingsType.None)
			{
				// Copying the delegate to a local stops a concurrent unsubscribe from making it
				// null between the check and the call.
				OnLoadSettingsChangedDelegate _onLoadSettingsChangedLocal = _onLoadSettingsChanged;
				if (_onLoadSettingsChangedLocal != null)
				{
					try
					{
						_onLoadSettingsChangedLocal(this, changedSettings);
					}
					catch (ThreadAbortException)
					{
						throw;
					}
					catch (Exception
						ex) when (!ex.IsShutdownException())
					{
						SellarixLog.ReportErrorWithSource(GetType().Name,
							SellarixLog.ExceptionMessage(
								"Failed to notify subscribers about changed settings", ex));
					}
				}
			}
		}

		#endregion

		#endregion
	}
}
