using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Web;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Configuration
{
	/// <summary>
	/// Represents the clientTaskServer configuration node.
	/// </summary>
	public class ClientTaskServerConfiguration : IEquatable<ClientTaskServerConfiguration>, ISellarixStoppable
	{
		#region Server/client's settings changed event notification

		/// <summary>
		/// Subscribers receive a bit mask, so one call can report several changed settings at once.
		/// </summary>
		internal delegate void OnLoadSettingsChangedDelegate( object sender, ChangedSettingsType settingsType );

		/// <summary>
		/// Lock-free accessors: each retries until no other thread has swapped the delegate between
		/// the read and the CompareExchange, so concurrent add and remove calls never lose a
		/// subscriber.
		/// </summary>
		internal event OnLoadSettingsChangedDelegate OnLoadSettingsChanged
		{
			add
			{
				OnLoadSettingsChangedDelegate current;

				do
				{
					current = _onLoadSettingsChanged;
					OnLoadSettingsChangedDelegate newValue = ( OnLoadSettingsChangedDelegate ) Delegate.Combine( current, value );
					// CompareExchange returns the value it found; if that is not the delegate just
					// read, another thread changed it and the loop builds the combination again.
					if( current == Interlocked.CompareExchange( ref _onLoadSettingsChanged, newValue, current ) )
						break;
				} while ( true );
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

		/// <summary>
		/// Values are distinct powers of two so they can be OR-ed together; for example TsWebSite |
		/// MaxComputers is 1 | 4 = 5.
		/// </summary>
		[Flags]
		internal enum ChangedSettingsType
		{
			None = 0,
			TsWebSite = 1,
			SendIntermediateEvents = 2,
			MaxComputers = 4,
			AllowExceedMaxComputersIfLastResort = 8,
			TickleServerName = 16,
			TickleServerTcpPort = 32,
			ClientTickleTcpPort = 64,
			TickleIntervalMSec = 128,
			LimitMaxClientsCountStrictly = 256,
			ClientInactivityTimeoutMin = 512,
			/// <summary>
			/// Composite masks that let a subscriber test whether any server-side or client-side
			/// value changed; Server is 1 | 16 | 32 = 49.
			/// </summary>
			Server = TsWebSite | TickleServerName | TickleServerTcpPort,
			Client = ClientTickleTcpPort
		}

		#endregion

		#region Properties (not all of them are used now)

		#region WebServer node settings

		#region NS server's web site

		/// <summary>
		/// Gets or sets a URL of NS web site.
		/// </summary>
		/// <remarks>Obsoleted in 8.0. Will be removed in a future release. Please use the property 'TsWebSite' intead.</remarks>
		[Obsolete(
			"Obsoleted in 8.0. Will be removed in a future release. Please use the property 'TsWebSite' intead.",
			false )]
		public string NsWebSite
		{
			get
			{
				return m_nsWebSite;
			}
			set
			{
				m_nsWebSite = value;
			}
		}


		/// <summary>
		/// Gets or sets a URL of TS web site.
		/// </summary>
		public string TsWebSite
		{
			get
			{
				return m_tsWebSite;
			}
			set
			{
				m_tsWebSite = value;
			}
		}

		public string TsPreferredHostname	{
			get { return	m_tsPreferredHostname; }
			set { m_tsPreferredHostname = value; }
		}

		#endregion

		/// <summary>
		/// Gets or sets maxComputers
		/// </summary>
		public int MaxComputers
		{
			get { return m_maxComputers; }
			set { m_maxComputers = value; }
		}

		/// <summary>
		/// Gets or sets allowExceedMaxComputersIfLastResort
		/// </summary>
		public bool AllowExceedMaxComputersIfLastResort
		{
			get { return m_bAllowExceedMaxComputersIfLastResort; }
			set { m_bAllowExceedMaxComputersIfLastResort = value; }
		}

		/// <summary>
		/// Gets or sets whether only authenticated clients are counted in MaxComputers
		/// or all clients are counted in MaxComputers
		/// </summary>
		public bool LimitMaxClientsCountStrictly
		{
			get { return _limitMaxClientsCountStrictly; }
			set { _limitMaxClientsCountStrictly = value; }
		}

		/// <summary>
		/// Gets or sets sendIntermediateEvents.
		/// </summary>
		public bool SendIntermediateEvents
		{
			get { return m_bSendIntermediateEvents; }
			set { m_bSendIntermediateEvents = value; }
		}

		#endregion

		#region Task remoting configs

		/// <summary>
		/// Gets or sets remotingConfigurationPath
		/// </summary>
		[Obsolete( "Not in use since 7.5. SP1" )]
		public string RemotingConfigurationPath
		{
			get { return m_RemotingConfigurationPath; }
			set { m_RemotingConfigurationPath = value; }
		}

		#endregion

		#region Data Source Configuration

		/// <summary>
		/// Gets or sets type
		/// </summary>
		public string DataSourceType
		{
			get { return m_DataSourceType; }
			set { m_DataSourceType = value; }
		}

		/// <summary>
		/// Gets or sets assembly
		/// </summary>
		public string DataSourceAssembly
		{
			get { return m_DataSourceAssembly; }
			set { m_DataSourceAssembly = value; }
		}

		/// <summary>
		/// Gets or sets configPath
		/// </summary>
		public string DataSourceConfigPath
		{
			get { return m_dataSourceConfigPath; }
			set { m_dataSourceConfigPath = value; }
		}

		#endregion

		#region NS Connection

		/// <summary>
		/// Gets or sets NSConnectionAssembly
		/// </summary>
		public string NSConnectionAssembly
		{
			get { return m_NSConnectionAssembly; }
			set { m_NSConnectionAssembly = value; }
		}

		/// <summary>
		/// Gets or sets NSConnectionType
		/// </summary>
		public string NSConnectionType
		{
			get { return m_NSConnectionType; }
			set { m_NSConnectionType = value; }
		}

		#endregion

		#region taskService node settings

		/// <summary>
		/// Gets or sets taskRemotingPort
		/// </summary>
		[Obsolete( "Not in use since 7.5. SP1" )]
		public int TaskRemotingPort
		{
			get { return m_taskRemotingPort; }
			set { m_taskRemotingPort = value; }
		}

		#endregion

		#region Tickle(Server notification) properties

		/// <summary>
		/// Gets or sets tickle server tcp port
		/// </summary>
		/// <remarks>stored as "serverTcpPort" attribute in configuration node "tickle"</remarks>
		public int TickleServerTcpPort
		{
			get { return m_tickleServerTcpPort; }
			set { m_tickleServerTcpPort = value; }
		}

		/// <summary>
		/// Gets or sets tickle client tcp port
		/// </summary>
		/// <remarks>stored as "clientTcpPort" attribute in configuration node "tickle"</remarks>
		public int ClientTickleTcpPort
		{
			get { return m_clientTickleTcpPort; }
			set { m_clientTickleTcpPort = value; }
		}

		/// <summary>
		/// Gets or sets client inactivity timeout in minutes
		/// </summary>
		/// <remarks>
		/// value range: 1 to 1440 inclusive
		/// stored as "clientInactivityTimeoutMin" attribute
		/// </remarks>
		public int ClientInactivityTimeoutMin
		{
			get { return _clientInactivityTimeoutMin; }
			// Clamped rather than rejected: 0 or a negative number becomes 1, 2000 becomes 1440,
			// so the value always stays within a day's minutes.
			set { _clientInactivityTimeoutMin = Math.Min( 1440, Math.Max( 1, value ) ); }
		}

		/// <summary>
		/// Gets or sets tickle server name
		/// </summary>
		//stored as "serverName" attribute in configuration node "tickle"
		public string TickleServerName
		{
			get { return m_tickleServerName; }
			set
			{
				// Anything from the first colon on is dropped, so "host:1234" is stored as "host".
				// A null value throws here.
				int pos = value.IndexOf( ":", StringComparison.Ordinal );

				m_tickleServerName = ( pos == -1 ) ? value : value.Substring( 0, pos );
			}
		}

		/// <summary>
		/// Gets or sets the interval between TCP connect during tickle ping session, in msec
		/// </summary>
		/// <remarks>stored as "intervalMSec" attribute in configuration node "tickle"</remarks>
		public int TickleIntervalMSec
		{
			get { return m_tickleIntervalMSec; }
			set { m_tickleIntervalMSec = value; }
		}

		#endregion

		/// <summary>
		/// Gets a value that specifies the absolute URL that was configured for the client task server sub-Web.
		/// </summary>
		public string ClientTaskBrarezaServerWeb
		{
			// Joins the web site with the sub-web path, so the result follows later changes to
			// either.
			get { return UrlBuilder.Combine( m_tsWebSite, m_clientTaskBrarezaServerWeb ); }
		}

		/// <summary>
		/// Gets the sub-Web hosting the client task server within the Web server specified by the <see cref="TsWebSite" /> property.
		/// </summary>
		public string BrarezaServerSubWeb
		{
			get { return m_clientTaskBrarezaServerWeb; }
			set { m_clientTaskBrarezaServerWeb = value; }
		}

		/// <summary>
		/// Gets or sets ResourceGuid.
		/// </summary>
		public BrarezaResourceGuid ResourceGuid
		{
			get { return m_resourceGuid; }
			set
			{
                // Only the first assignment may change the GUID; setting the value it already
                // holds again is allowed, and any other value throws.
                if( BrarezaResourceGuid.EmptyResource != m_resourceGuid && m_resourceGuid != value )
                    throw new Exception( "The server resource GUID may only be set once to the NS resource computer GUID of this machine." );

                m_resourceGuid = value;
			}
		}

		/// <summary>
		/// Gets server secret.
		/// </summary>
		[Obsolete( "Server secret is not used in versions since 7.5" )]
		public Guid ServerSecret
		{
			get { return m_serverSecret; }
		}

		#endregion

		#region Member Variables

		#region WebServer node settings

		/// <summary>
		/// "clientTaskServer" node setting
		/// URL to the NS web site.
		/// </summary>
		protected volatile string m_nsWebSite;

		/// <summary>
		/// "clientTaskServer" node setting
		/// URL to the TS web site.
		/// </summary>
		protected volatile string m_tsWebSite;

		protected volatile string m_tsPreferredHostname;

		/// <summary>
		/// "clientTaskServer" node setting
		/// </summary>
		protected volatile int m_maxComputers = 5000;
		protected volatile bool m_bAllowExceedMaxComputersIfLastResort = true;
		private volatile bool _limitMaxClientsCountStrictly;
		/// <summary>
		/// "clientTaskServer" node setting
		/// </summary>
		protected volatile bool m_bSendIntermediateEvents;
		#endregion

		#region dataSource node settings

		/// <summary>
		/// "dataSource" node setting
		/// </summary>
		protected string m_DataSourceType;
		/// <summary>
		/// "dataSource" node setting
		/// </summary>
		protected string m_DataSourceAssembly;
		/// <summary>
		/// "dataSource" node setting
		/// </summary>
		protected string m_dataSourceConfigPath;
		#endregion

		#region nsConnection node setting
		/// <summary>
		/// "nsConnection" node setting
		/// </summary>
		protected string m_NSConnectionAssembly;
		protected string m_NSConnectionType;
		#endregion

		/// <summary>
		/// "clientTaskServer" node setting
		/// </summary>
		/// <remarks>Not in use since 7.5. SP1</remarks>
		[Obsolete( "Not in use since 7.5. SP1" )]
		protected string m_RemotingConfigurationPath = string.Empty;

		/// <summary>
		/// "clientTaskServer" node setting
		/// </summary>
		/// <remarks>Not in use since 7.5. SP1</remarks>
		[Obsolete( "Not in use since 7.5. SP1" )]
		protected int m_taskRemotingPort = 50120;

		/// <summary>
		/// "tickle" node setting
		/// </summary>
		protected volatile int m_tickleServerTcpPort;
		/// <summary>
		/// "tickle" node setting
		/// </summary>
		protected volatile string m_tickleServerName;
		/// <summary>
		/// "tickle" node setting
		/// </summary>
		protected volatile int m_clientTickleTcpPort = 506;

		/// <summary>
		/// Written directly, this default skips the setter's clamp; 45 already lies within 1 to
		/// 1440.
		/// </summary>
		private volatile int _clientInactivityTimeoutMin = 45;

		/// <summary>
		/// "tickle" node setting
		/// </summary>
		protected volatile int m_tickleIntervalMSec = 300000;

		/// <summary>
		/// Client task server sub-Web
		/// "clientTaskServer" node setting
		/// </summary>
		protected string m_clientTaskBrarezaServerWeb;

		protected volatile BrarezaResourceGuid m_resourceGuid = BrarezaResourceGuid.EmptyResource;

		/// <summary>
		/// "clientTaskServer" node setting
		/// </summary>
		[Obsolete( "Server secret is not used in versions since 7.5" )]
		protected Guid m_serverSecret = Guid.NewGuid();

		/// <summary>
		/// Set only through the event accessors and Stop; FromXml reads it to decide whether to
		/// notify.
		/// </summary>
		private OnLoadSettingsChangedDelegate _onLoadSettingsChanged;

		#endregion

		#region Methods

		/// <summary>
		/// Reads all sections, records in a mask each tracked value that differs from the current
		/// one, and then notifies subscribers. Data-source and connection values are replaced
		/// without being tracked.
		/// </summary>
		public void FromXml( XmlNode node )
		{
			ChangedSettingsType changedSettingsTypes = ChangedSettingsType.None;

			XmlNode ctsNode = XmlNodeHelper.SelectSingleNode( "clientTaskServer", node );
			//NSWebSite Reading
			XmlNode nsWebSiteNode = node.SelectSingleNode( "tsWebSite" );
			// The tsWebSite node is optional; when it is absent, both the web site and the
			// preferred hostname keep their current values.
			if( nsWebSiteNode != null )
			{
				string nsWebSite = nsWebSiteNode.GetAttr( "url", true );
				if( string.CompareOrdinal( TsWebSite, nsWebSite ) != 0 )
				{
					TsWebSite = nsWebSite;
					changedSettingsTypes |= ChangedSettingsType.TsWebSite;
				}

			    string tsPreferredHostname = nsWebSiteNode.GetAttr( "preferredHostname", true );
				// The preferred hostname is updated without setting a flag, so a change to it
				// alone never raises the event.
				if( String.CompareOrdinal( TsPreferredHostname, tsPreferredHostname ) != 0 ) {
					TsPreferredHostname = tsPreferredHostname;
				} // if
			}

			m_clientTaskBrarezaServerWeb = ctsNode.GetAttr( "clientTaskSubWeb" );

			// Check if this value has changed
			bool bSendIntermediateEvents = ctsNode.GetAttrBool( "sendIntermediateEvents", false );
			if( m_bSendIntermediateEvents != bSendIntermediateEvents )
			{
				m_bSendIntermediateEvents = bSendIntermediateEvents;
				changedSettingsTypes |= ChangedSettingsType.SendIntermediateEvents;
			}

			// Check if this value has changed
			int maxComputers = ctsNode.GetAttrInt( "maxComputers", 5000 );
			if( m_maxComputers != maxComputers )
			{
				m_maxComputers = maxComputers;
				changedSettingsTypes |= ChangedSettingsType.MaxComputers;
			}

			// Check if this value has changed
			bool bAllowExceedMaxComputers = ctsNode.GetAttrBool( "allowExceedMaxComputersIfLastResort", true );
			if( m_bAllowExceedMaxComputersIfLastResort != bAllowExceedMaxComputers )
			{
				m_bAllowExceedMaxComputersIfLastResort = bAllowExceedMaxComputers;
				changedSettingsTypes |= ChangedSettingsType.AllowExceedMaxComputersIfLastResort;
			}

			// Check if this value has changed
			bool limitMaxClientsCountStrictly = ctsNode.GetAttrBool( "limitMaxClientsCountStrictly", false );
			if( _limitMaxClientsCountStrictly != limitMaxClientsCountStrictly )
			{
				_limitMaxClientsCountStrictly = limitMaxClientsCountStrictly;
				changedSettingsTypes |= ChangedSettingsType.LimitMaxClientsCountStrictly;
			}

			XmlNode tickleNode = XmlNodeHelper.SelectSingleNode( "tickle", node );
			
			string tickleServerName = tickleNode.GetAttr( "serverName" );
			if( string.CompareOrdinal( TickleServerName, tickleServerName ) != 0 )
			{
				// The setter strips any ":port" suffix, so if the attribute holds a port, the
				// stored name never equals the attribute. The flag is then set again on every
				// parse.
				TickleServerName = tickleServerName;
				changedSettingsTypes |= ChangedSettingsType.TickleServerName;
			}
					
			int tickleServerTcpPort = tickleNode.GetAttrInt( "serverTcpPort" );
			if( m_tickleServerTcpPort != tickleServerTcpPort )
			{
				m_tickleServerTcpPort = tickleServerTcpPort;
				changedSettingsTypes |= ChangedSettingsType.TickleServerTcpPort;
			}

			//this value is a client-specific node, but we need it on the server, too
			int clientTickleTcpPort = tickleNode.GetAttrInt( "clientTcpPort" );
			if( m_clientTickleTcpPort != clientTickleTcpPort )
			{
				m_clientTickleTcpPort = clientTickleTcpPort;
				changedSettingsTypes |= ChangedSettingsType.ClientTickleTcpPort;
			}

			// Check if this value has changed
			int tickleIntervalMSec = tickleNode.GetAttrInt( "intervalMSec" );
			if( m_tickleIntervalMSec != tickleIntervalMSec )
			{
				m_tickleIntervalMSec = tickleIntervalMSec;
				changedSettingsTypes |= ChangedSettingsType.TickleIntervalMSec;
			}

			int newTimeout = tickleNode.GetAttrInt( "clientInactivityTimeoutMin", 45 );
			// The comparison uses the value read, but the setter clamps it. An out-of-range
			// attribute such as 0 stores 1 and reports a change on every parse.
			if( ClientInactivityTimeoutMin != newTimeout )
			{
				ClientInactivityTimeoutMin = newTimeout;
				changedSettingsTypes |= ChangedSettingsType.ClientInactivityTimeoutMin;
			}

			XmlNode nDatasource = XmlNodeHelper.SelectSingleNode( "dataSource", node );
			
			m_DataSourceType = nDatasource.GetAttr( "type" );
			m_DataSourceAssembly = nDatasource.GetAttr( "assembly" );
			m_dataSourceConfigPath = nDatasource.GetAttr( "configPath" );

			XmlNode nNSConnection = XmlNodeHelper.SelectSingleNode( "nsConnection", node );

			m_NSConnectionType = nNSConnection.GetAttr( "type", true );
			m_NSConnectionAssembly = nNSConnection.GetAttr( "assembly", true );
			
			bool bLoading = BaseXmlConfigurationObject.IsLoading;

			if( SellarixLog.IsTrace && LogHelper.ClientTaskServer > 1 )
			{
				SellarixLog.ReportProfile(
					"[" + GetType().Name + "] Configuration " + ( bLoading ? "loaded" : "parsed" ) + " :" + "\n TS web site=" + ( TsWebSite ?? String.Empty )
						+ ",\n TS preferred hostname=" + ( TsPreferredHostname ?? String.Empty )
						+ ",\n client task sub web=" + ( BrarezaServerSubWeb ?? String.Empty )
						+ ",\n send intermediate events=" + SendIntermediateEvents
						+ ",\n maximum computers=" + MaxComputers
						+ ",\n allow exceed maximum computers if last resort=" + AllowExceedMaxComputersIfLastResort
						+ ",\n limit maximum computers strictly=" + LimitMaxClientsCountStrictly
						+ ",\n tickle server name=" + ( TickleServerName ?? String.Empty )
						+ ",\n tickle server tcp port=" + TickleServerTcpPort
						+ ",\n client tickle tcp port=" + ClientTickleTcpPort 
						+ ",\n client tickle interval=" + TimeSpan.FromMilliseconds(TickleIntervalMSec) 
						+ ",\n client inactivity timeout=" + ClientInactivityTimeoutMin
						+ ",\n data source type=" + ( DataSourceType ?? String.Empty ) 
						+ ",\n data source assembly=" + ( DataSourceAssembly ?? String.Empty ) 
						+ ",\n data source config path=" + ( DataSourceConfigPath ?? String.Empty ) 
						+ ",\n NS connection type=" + ( NSConnectionType ?? String.Empty ) 
						+ ",\n NS connection assembly=" + ( NSConnectionAssembly ?? String.Empty ) 
						+ ",\n changed settings:" + changedSettingsTypes );
			}

			// Notify the subscribers about the changed settings
			if( ( !bLoading && changedSettingsTypes == ChangedSettingsType.None ) || _onLoadSettingsChanged == null )
				return;

			try
			{
				_onLoadSettingsChanged( this, changedSettingsTypes );
			}
			catch( ThreadAbortException )
			{
				// Thread aborts and shutdown exceptions are passed on; any other subscriber
				// failure is logged so that it cannot abort the configuration parse.
				throw;
			}
			catch( Exception x )
			{
				if( x.IsShutdownException() )
					throw;

				SellarixLog.ReportErrorWithSource( GetType().Name, SellarixLog.ExceptionMessage( "Failed to notify subscribers about changed settings", x ) );
			}
		}

		/// <summary>
		/// Writes sibling elements into the writer's current element. The attribute names match
		/// those FromXml reads.
		/// </summary>
		public void ToXml( XmlWriter wr )
		{
			wr.WriteStartElement( "clientTaskServer" );
			{
				wr.WriteAttributeString( "clientTaskSubWeb", m_clientTaskBrarezaServerWeb );
				wr.WriteAttributeString( "sendIntermediateEvents", m_bSendIntermediateEvents.ToString() );
				wr.WriteAttributeString( "maxComputers", m_maxComputers.ToString( CultureInfo.InvariantCulture ) );
				wr.WriteAttributeString( "allowExceedMaxComputersIfLastResort", m_bAllowExceedMaxComputersIfLastResort.ToString() );
				wr.WriteAttributeString( "limitMaxClientsCountStrictly", _limitMaxClientsCountStrictly.ToString() );
			}
			wr.WriteEndElement();

			wr.WriteStartElement( "tickle" );
			{
				wr.WriteAttributeString( "clientTcpPort", m_clientTickleTcpPort.ToString( CultureInfo.InvariantCulture ) );
				wr.WriteAttributeString( "serverName", m_tickleServerName );
				wr.WriteAttributeString( "serverTcpPort", m_tickleServerTcpPort.ToString( CultureInfo.InvariantCulture ) );
				wr.WriteAttributeString( "intervalMSec", m_tickleIntervalMSec.ToString( CultureInfo.InvariantCulture ) );
				wr.WriteAttributeString( "clientInactivityTimeoutMin", _clientInactivityTimeoutMin.ToString( CultureInfo.InvariantCulture ) );
			}
			wr.WriteEndElement();

			wr.WriteStartElement( "dataSource" );
			{
				wr.WriteAttributeString( "type", m_DataSourceType );
				wr.WriteAttributeString( "assembly", m_DataSourceAssembly );
				wr.WriteAttributeString( "configPath", m_dataSourceConfigPath );
			}
			wr.WriteEndElement();

			// The nsWebSite element is written only when not saving. FromXml never reads it; it
			// carries the same URL as tsWebSite.
			if( !BaseXmlConfigurationObject.IsSaving )
			{
				wr.WriteStartElement( "nsWebSite" );
				wr.WriteAttributeString( "url", TsWebSite );
				wr.WriteEndElement();
			}

			wr.WriteStartElement( "tsWebSite" );
			{
				wr.WriteAttributeString( "url", TsWebSite );
				wr.WriteAttributeString( "preferredHostname", TsPreferredHostname );
			}
			wr.WriteEndElement();

			wr.WriteStartElement( "nsConnection" );
			{
				wr.WriteAttributeString( "type", m_NSConnectionType );
				wr.WriteAttributeString( "assembly", m_NSConnectionAssembly );
			}
			wr.WriteEndElement();
		}

		public bool Equals( ClientTaskServerConfiguration other )
		{
			if( other == null )
				return false;

			if( ReferenceEquals( this, other ) )
				return true;

			// Every compare here is ordinal except the data source config path, which ignores
			// case.
			return String.Compare( m_tsWebSite, other.m_tsWebSite, CultureInfo.InvariantCulture, CompareOptions.Ordinal ) == 0 &&
			       String.Compare( m_tsPreferredHostname, other.m_tsPreferredHostname, CultureInfo.InvariantCulture, CompareOptions.Ordinal ) == 0 &&
			       String.Compare( m_clientTaskBrarezaServerWeb, other.m_clientTaskBrarezaServerWeb, CultureInfo.InvariantCulture, CompareOptions.Ordinal ) == 0 &&
			       m_bSendIntermediateEvents == other.m_bSendIntermediateEvents &&
			       m_maxComputers == other.m_maxComputers &&
			       m_bAllowExceedMaxComputersIfLastResort == other.m_bAllowExceedMaxComputersIfLastResort &&
			       _limitMaxClientsCountStrictly == other._limitMaxClientsCountStrictly &&
			       String.Compare( m_tickleServerName, other.m_tickleServerName, CultureInfo.InvariantCulture, CompareOptions.Ordinal ) == 0 &&
			       m_tickleServerTcpPort == other.m_tickleServerTcpPort &&
			       m_clientTickleTcpPort == other.m_clientTickleTcpPort &&
			       m_tickleIntervalMSec == other.m_tickleIntervalMSec &&
			       _clientInactivityTimeoutMin == other._clientInactivityTimeoutMin &&
			       String.Compare( m_DataSourceType, other.m_DataSourceType, CultureInfo.InvariantCulture, CompareOptions.Ordinal ) == 0 &&
			       String.Compare( m_DataSourceAssembly, other.m_DataSourceAssembly, CultureInfo.InvariantCulture, CompareOptions.Ordinal ) == 0 &&
			       String.Compare( m_dataSourceConfigPath, other.m_dataSourceConfigPath, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase ) == 0 &&
			       String.Compare( m_NSConnectionType, other.m_NSConnectionType, CultureInfo.InvariantCulture, CompareOptions.Ordinal ) == 0 &&
			       String.Compare( m_NSConnectionAssembly, other.m_NSConnectionAssembly, CultureInfo.InvariantCulture, CompareOptions.Ordinal ) == 0;
		}

		/// <summary>
		/// Drops every subscriber in one step, so later FromXml calls notify no one.
		/// </summary>
		public virtual void Stop()
		{
			_onLoadSettingsChanged = null;
		}

		#endregion
	}
}
