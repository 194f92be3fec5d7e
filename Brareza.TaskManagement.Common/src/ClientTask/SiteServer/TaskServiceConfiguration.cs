/*
 * Holds the task service settings (ports, intervals, thread and request limits, computer limits
 * and web site values), with defaults in the field initializers and floors or clamps in several
 * setters. ToXml writes them as child elements with attributes under one root element, and
 * OnFromXml reads the same layout back. Both split the work by the ExportOptions flags into a Base
 * group and an Advanced group. FromXml fills a fresh instance, while UpdateFromXml changes an
 * existing one and leaves unselected groups untouched. Values read through properties get the
 * setters' limits; values assigned straight to fields get none.
 */
using System;
using System.Globalization;
using System.Xml;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.SiteServer
{
	public class TaskServiceConfiguration
	{
	    [Obsolete("Not in use since 7.5. SP1")]
        protected bool m_bUseEnhancedParameterSecurity = false;

        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
        protected bool m_bRestartServicesAutomatically = false;

		[Obsolete("Obsoleted in 8.0. Will be made internal.")]
		protected bool m_bSendIntermediateStatusEvents = false;

        private int _maxTaskInstancesPerMachine = 10;

        private bool _limitMaxClientsCountStrictly = false;

        [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use the property 'TsWebSite' intead.")]
        public string NsWebSite { get; set; }

        public string TsWebSite { get; set; }

        [Obsolete("Obsoleted in 8.0. Will be removed in a future release.")]
        public string TsPreferredHostname { get; set; }

        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
		protected int m_nTaskUpdateIntervalMSec = 1000*60*3;

        /// <summary>
        /// Exported and imported only under the Advanced option, inside the remoteClientTaskManager
        /// element.
        /// </summary>
        internal int MaxTaskInstancesPerMachine
        {
            get { return _maxTaskInstancesPerMachine; }
            set { _maxTaskInstancesPerMachine = value; }
        }

        public int TaskUpdateIntervalMSec
        {
            get { return m_nTaskUpdateIntervalMSec; }
            // Values below 10 seconds are raised to 10000 ms: setting 5000 stores 10000, while
            // 60000 stays 60000. The field initializer's 180000 ms default does not pass through
            // this check.
            set 
            { 
                const int minValue = 1000*10;
                m_nTaskUpdateIntervalMSec = Math.Max(minValue, value);
            }
        }

        private int _cleanupIntervalSec = 300;
        /// <summary>
        /// The setter floors at 300 seconds, equal to the default, so 120 becomes 300 and 600 stays
        /// 600.
        /// </summary>
        internal int CleanupIntervalSec
        {
            get
            {
                return _cleanupIntervalSec;
            }
            set
            {
                _cleanupIntervalSec = Math.Max(300, value);
            }
        }

        private int _maxThreads = 10;
        /// <summary>
        /// This limit and the other thread and request limits below have no setter checks, so zero
        /// or negative values are stored as given.
        /// </summary>
        internal int MaxThreads
        {
            get
            {
                return _maxThreads;
            }
            set
            {
                _maxThreads = value;
            }
        }

        private int _maxTerminatingTaskThreads = 10;
        internal int MaxTerminatingTaskThreads
        {
            get
            {
                return _maxTerminatingTaskThreads;
            }
            set
            {
                _maxTerminatingTaskThreads = value;
            }
        }

        private int _maxServerTaskThreads = 30;
        internal int MaxServerTaskThreads
        {
            get
            {
                return _maxServerTaskThreads;
            }
            set
            {
                _maxServerTaskThreads = value;
            }
        }

        private int _maxClientTaskThreads = 30;
        internal int MaxClientTaskThreads
        {
            get
            {
                return _maxClientTaskThreads;
            }
            set
            {
                _maxClientTaskThreads = value;
            }
        }

        private int _maxTaskInstanceRequests = 15000;
        internal int MaxTaskInstanceRequests
        {
            get
            {
                return _maxTaskInstanceRequests;
            }
            set
            {
                _maxTaskInstanceRequests = value;
            }
        }

        private int _maxTaskInstanceRequestQuery = -1;
        /// <summary>
        /// Non-positive values and int.MaxValue all become -1: 0, -5 and 2147483647 store -1, while
        /// 200 stays 200. The -1 default is written to XML as "-1" and reads back unchanged.
        /// </summary>
        internal int MaxTaskInstanceRequestQuery
        {
            get
            {
                return _maxTaskInstanceRequestQuery;
            }
            set
            {
                _maxTaskInstanceRequestQuery = (value <= 0 || value == int.MaxValue) ? -1 : value;
            }
        }

        private int _cacheReleaseSec = 30 * 60;
        /// <summary>
        /// Default is 1800 seconds. The setter floors at 30, so 10 becomes 30.
        /// </summary>
        internal int CacheReleaseSec
        {
            get
            {
                return _cacheReleaseSec;
            }
            set
            {
                const int minValue = 30;
                _cacheReleaseSec = Math.Max(minValue, value);
            }
        }

        /// <summary>
        /// The tickle ports and the tickle interval are plain fields, written and read with no
        /// range checks.
        /// </summary>
        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
		protected int m_nClientToServerTicklePort = 50124;

        public int ClientToServerTicklePort
		{
			get
			{
				return m_nClientToServerTicklePort;
			}
			set
			{
				m_nClientToServerTicklePort = value;
			}
		}


        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
		protected int m_nServerToNSTicklePort = 50123;

		public int ServerToNSTicklePort
		{
			get
			{
				return m_nServerToNSTicklePort;
			}
			set
			{
				m_nServerToNSTicklePort = value;
			}
		}

        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
		protected int m_nMinIntervalBetweenTickleMSec = 1000*60*5;

		public int MinIntervalBetweenTickleMSec
		{
			get
			{
				return m_nMinIntervalBetweenTickleMSec;
			}
			set
			{
				m_nMinIntervalBetweenTickleMSec = value;
			}
		}

        private int _clientInactivityTimeoutMin = 45;
        /// <summary>
        /// Clamped to 1..1440 minutes: 0 becomes 1, 2000 becomes 1440, and 45 stays 45. OnFromXml
        /// assigns through this property, so values read from XML are clamped too.
        /// </summary>
        internal int ClientInactivityTimeoutMin
        {
            get { return _clientInactivityTimeoutMin; }
            set
            {
                const int MinValue = 1;
                const int MaxValue = 1440;

                _clientInactivityTimeoutMin = Math.Min( MaxValue, Math.Max( MinValue, value ) ); 
            }
        }

        [Obsolete("Not in use since 7.5. SP1")]
        protected int m_nWebToTaskServerRemotingPort = 50121;

        [Obsolete("Not in use since 7.5. SP1")]
        public int WebToTaskServerRemotingPort
		{
			get
			{
				return m_nWebToTaskServerRemotingPort;
			}
			set
			{
				m_nWebToTaskServerRemotingPort = value;
			}
		}

        [Obsolete("Not in use since 7.5. SP1")]
        protected int m_nTaskServerToDataLoaderRemotingPort = 50120;
        
        [Obsolete("Not in use since 7.5. SP1")]
        public int TaskServerToDataLoaderRemotingPort
		{
			get
			{
				return m_nTaskServerToDataLoaderRemotingPort;
			}
			set
			{
				m_nTaskServerToDataLoaderRemotingPort = value;
			}
		}

        /// <summary>
        /// Still written and read under Advanced, in the remoting element, alongside the remoting
        /// ports.
        /// </summary>
        [Obsolete("Not in use since 7.5. SP1")]
        public bool UseEnhancedParameterSecurity
		{
			get
			{
				return m_bUseEnhancedParameterSecurity;
			}
			set
			{
				m_bUseEnhancedParameterSecurity = value;
			}
		}

        [Obsolete("Not in use since 7.5. SP1")]
        protected int m_nTickleServiceRemotingPort = 50122;

        [Obsolete("Not in use since 7.5. SP1")]
        public int TickleServiceRemotingPort
		{
			get
			{
				return m_nTickleServiceRemotingPort;
			}
			set
			{
				m_nTickleServiceRemotingPort = value;
			}
		}

		/// <summary>
		/// Builds a new Guid from the same fixed string on each read, so every call returns equal
		/// values.
		/// </summary>
		public static Guid DefaultPolicyItemGuid
		{
			get
			{
				return new Guid("82dd5c64-833a-403f-97ce-467c0345c4e2");
			}
		}

        /// <summary>
        /// Written under Base as the automatic attribute of restartServices. On read, a missing
        /// element leaves it unchanged and a missing attribute gives false.
        /// </summary>
        public bool RestartServicesAutomatically
		{
			get
			{
				return m_bRestartServicesAutomatically;
			}
			set
			{
				m_bRestartServicesAutomatically = value;
			}
		}


		public bool SendIntermediateStatusEvents
		{
			get
			{
				return m_bSendIntermediateStatusEvents;
			}
			set
			{
				m_bSendIntermediateStatusEvents = value;
			}
		}

        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
		protected int m_maxComputers = 5000;

        /// <summary>
        /// Written under Base with allowExceedMaxComputersIfLastResort. On read, a missing
        /// maxComputers attribute gives 5000 rather than the current value.
        /// </summary>
        public int MaxComputers
		{
			get
			{
				return m_maxComputers;
			}
			set
			{
				m_maxComputers = value;
			}
		}

        [Obsolete("Obsoleted in 8.0. Will be made internal.")]
		protected bool m_bAllowExceedMaxComputersIfLastResort = true;

		public bool AllowExceedMaxComputersIfLastResort
		{
			get
			{
				return m_bAllowExceedMaxComputersIfLastResort;
			}
			set
			{
				m_bAllowExceedMaxComputersIfLastResort = value;
			}
		}

        /// <summary>
        /// Written and read only when Advanced is set, as an attribute of the computers element.
        /// </summary>
        internal bool LimitMaxClientsCountStrictly
        {
            get { return _limitMaxClientsCountStrictly; }
            set { _limitMaxClientsCountStrictly = value; }
        }

        #region serialization

        #region Public interface
        
        /// <summary>
        /// Flags choose which groups are written or read. Base covers events, tickle ports,
        /// computers, restart and task download. Advanced covers the inactivity timeout, remoting,
        /// the strict client limit, the web sites and the execution engine limits. With None,
        /// nothing is written inside the root, and reading only checks that the root exists.
        /// </summary>
        [Flags]
        public enum ExportOptions { None = 0, Base = 1, Advanced = 2, All = (Base | Advanced) };

        public void ToXml(XmlTextWriter wr, string rootName)
        {
            ToXml(wr, rootName, ExportOptions.All);
        }

        /// <summary>
        /// Element order is fixed: events, tickle, remoting, computers, restartServices, nsWebSite,
        /// tsWebSite, taskDownload, remoteClientTaskManager, taskExecutionEngine. Each is written
        /// only when its group is selected. Numbers use the invariant culture, and booleans come
        /// out as True or False.
        /// </summary>
        public void ToXml(XmlTextWriter wr, string rootName, ExportOptions exportOptions)
        {
            // Write Start Element
            using (new ElementWriter(wr, rootName))
            {
                // Events
                if ((exportOptions & ExportOptions.Base) != 0)
                {
                    using (new ElementWriter(wr, "events"))
                    {
                        // Attributes
                        wr.WriteAttributeString("sendIntermediateEvents", m_bSendIntermediateStatusEvents.ToString());
                    }

                    // Tickle Element
                    using (new ElementWriter(wr, "tickle"))
                    {
                        // Attributes
                        wr.WriteAttributeString("clientToServerTicklePort", m_nClientToServerTicklePort.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("serverToNSTicklePort", m_nServerToNSTicklePort.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("minIntervalBetweenTickleMSec", m_nMinIntervalBetweenTickleMSec.ToString(CultureInfo.InvariantCulture));
                        // Within Base, the inactivity timeout is added to the tickle element only
                        // when Advanced is also set.
                        if ((exportOptions & ExportOptions.Advanced) != 0)
                        {
                            wr.WriteAttributeString("clientInactivityTimeoutMin", _clientInactivityTimeoutMin.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
                else if((exportOptions & ExportOptions.Advanced) != 0)
                {
                    // Advanced without Base still writes a tickle element holding only
                    // clientInactivityTimeoutMin, which OnFromXml picks up in its Advanced-only
                    // branch.
                    using (new ElementWriter(wr, "tickle"))
                    {
                        // Attributes
                        wr.WriteAttributeString("clientInactivityTimeoutMin", _clientInactivityTimeoutMin.ToString(CultureInfo.InvariantCulture));
                    }
                }

                // The remoting element, with its obsolete ports and security flag, is written only
                // under Advanced.
                if ((exportOptions & ExportOptions.Advanced) != 0)
                {
                    // Remoting element
                    using (new ElementWriter(wr, "remoting"))
                    {
                        // Attributes
                        wr.WriteAttributeString("webToTaskServerRemotingPort", m_nWebToTaskServerRemotingPort.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("taskServerToDataLoaderRemotingPort", m_nTaskServerToDataLoaderRemotingPort.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("tickleServiceRemotingPort", m_nTickleServiceRemotingPort.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("useEnhancedParameterSecurity", m_bUseEnhancedParameterSecurity.ToString());
                    }
                }

                // Computers
                if ((exportOptions & ExportOptions.Base) != 0)
                {
                    using (new ElementWriter(wr, "computers"))
                    {
                        // Attributes
                        wr.WriteAttributeString("maxComputers", m_maxComputers.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("allowExceedMaxComputersIfLastResort", m_bAllowExceedMaxComputersIfLastResort.ToString());
                        if ((exportOptions & ExportOptions.Advanced) != 0)
                        {
                            wr.WriteAttributeString("limitMaxClientsCountStrictly", _limitMaxClientsCountStrictly.ToString(CultureInfo.InvariantCulture));
                        }
                    }

                    //<restartServices automatic="No" />
                    using (new ElementWriter(wr, "restartServices"))
                    {
                        // Attributes
                        wr.WriteAttributeString("automatic", m_bRestartServicesAutomatically.ToString());
                    }
                }
                else if ((exportOptions & ExportOptions.Advanced) != 0)
                {
                    // An Advanced-only export writes a computers element holding just the
                    // strict-limit flag.
                    using (new ElementWriter(wr, "computers"))
                    {
                        // Attributes
                        wr.WriteAttributeString("limitMaxClientsCountStrictly", _limitMaxClientsCountStrictly.ToString(CultureInfo.InvariantCulture));
                    }
                }

                if ((exportOptions & ExportOptions.Advanced) != 0)
                {
                    // Both nsWebSite and tsWebSite carry TsWebSite as url. OnFromXml reads only
                    // tsWebSite back, and this class never writes or reads NsWebSite.
                    using (new ElementWriter(wr, "nsWebSite"))
                    {
                        // Attributes
                        wr.WriteAttributeString("url", TsWebSite);
                    }

                    using (new ElementWriter(wr, "tsWebSite"))
                    {
                        wr.WriteAttributeString("url", TsWebSite);
                        // A null preferred hostname is written as an empty attribute.
                        wr.WriteAttributeString("preferredHostname", TsPreferredHostname ?? string.Empty);
                    }
                }

                // Task download
                if ((exportOptions & ExportOptions.Base) != 0)
                {
                    using (new ElementWriter(wr, "taskDownload"))
                    {
                        // Attributes
                        wr.WriteAttributeString("taskUpdateIntervalMSec", m_nTaskUpdateIntervalMSec.ToString(CultureInfo.InvariantCulture));
                    }
                }

                if ((exportOptions & ExportOptions.Advanced) != 0)
                {
                    using (new ElementWriter(wr, "remoteClientTaskManager"))
                    {
                        // Attributes
                        wr.WriteAttributeString("maxTaskInstancesPerMachine", MaxTaskInstancesPerMachine.ToString(CultureInfo.InvariantCulture));
                    }

                    using (new ElementWriter(wr, "taskExecutionEngine"))
                    {
                        // Attributes
                        wr.WriteAttributeString("cleanupIntervalSec", CleanupIntervalSec.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("maxThreads", MaxThreads.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("maxTerminatingTaskThreads", MaxTerminatingTaskThreads.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("maxServerTaskThreads", MaxServerTaskThreads.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("maxClientTaskThreads", MaxClientTaskThreads.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("maxTaskInstanceRequests", MaxTaskInstanceRequests.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("maxTaskInstanceRequestQuery", MaxTaskInstanceRequestQuery.ToString(CultureInfo.InvariantCulture));
                        wr.WriteAttributeString("cacheReleaseSec", CacheReleaseSec.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        public static TaskServiceConfiguration FromXml(XmlNode node, string rootName)
        {
            return FromXml(node, rootName, ExportOptions.All);
        }

        /// <summary>
        /// The new instance starts from the field defaults, so groups excluded by exportOptions
        /// keep those defaults.
        /// </summary>
        public static TaskServiceConfiguration FromXml(XmlNode node, string rootName, ExportOptions exportOptions)
        {
            TaskServiceConfiguration tsc = new TaskServiceConfiguration();
            tsc.OnFromXml(node, rootName, exportOptions);
            return tsc;
        }

        /// <summary>
        /// Only the selected groups are overwritten; everything else keeps this instance's current
        /// values.
        /// </summary>
        public void UpdateFromXml(XmlNode node, string rootName, ExportOptions exportOptions)
        {
            OnFromXml(node, rootName, exportOptions);
        }

        #endregion

        protected void OnFromXml(XmlNode itemElem, string rootName)
        {
            OnFromXml(itemElem, rootName, ExportOptions.All);
        }

        /// <summary>
        /// rootName is resolved with SelectSingleNode under itemElem, so it acts as an XPath
        /// relative to that node. Groups are read in the order ToXml writes them, but each lookup
        /// is by element name, not position.
        /// </summary>
        private void OnFromXml(XmlNode itemElem, string rootName, ExportOptions exportOptions)
        {
            // Configuration element
            XmlNode configNode = itemElem.SelectSingleNode(rootName);

            // A missing root element raises a plain Exception that names rootName.
            if (configNode == null)
                throw new Exception("Unable to find task service configuration under node " + rootName);

            if ((exportOptions & ExportOptions.Base) != 0)
            {
                // Events element
                XmlNode eventsNode = XmlNodeHelper.SelectSingleNode("events", configNode);
                // Under Base, sendIntermediateEvents falls back to false when the attribute is
                // absent.
                m_bSendIntermediateStatusEvents = XmlNodeHelper.GetAttrBool(eventsNode, "sendIntermediateEvents", false);

                // Tickle element
                XmlNode tickleNode = XmlNodeHelper.SelectSingleNode("tickle", configNode);
                // The tickle ports and interval are read with no fallback value and stored
                // straight into the fields, with no range checks.
                m_nClientToServerTicklePort = XmlNodeHelper.GetAttrInt(tickleNode, "clientToServerTicklePort");
                m_nServerToNSTicklePort = XmlNodeHelper.GetAttrInt(tickleNode, "serverToNSTicklePort");
                m_nMinIntervalBetweenTickleMSec = XmlNodeHelper.GetAttrInt(tickleNode, "minIntervalBetweenTickleMSec");
                if ((exportOptions & ExportOptions.Advanced) != 0)
                {
                    // Assigned through the property so the 1..1440 clamp applies. 45 is used when
                    // the attribute is absent.
                    ClientInactivityTimeoutMin = XmlNodeHelper.GetAttrInt(tickleNode, "clientInactivityTimeoutMin", 45);
                }
            }
            else if ((exportOptions & ExportOptions.Advanced) != 0)
            {
                // Tickle element
                XmlNode tickleNode = XmlNodeHelper.SelectSingleNode("tickle", configNode);
                // In the Advanced-only case a missing tickle element is tolerated, and the timeout
                // keeps its current value.
                if (tickleNode != null)
                {
                    ClientInactivityTimeoutMin = XmlNodeHelper.GetAttrInt(tickleNode, "clientInactivityTimeoutMin", 45);
                }
            }

            if ((exportOptions & ExportOptions.Advanced) != 0)
            {
                // If any helper call here throws XmlItemNotFoundException, the exception is
                // swallowed. Fields assigned before the failing call keep their new values and the
                // rest keep their previous ones.
                try
                {
                    // Remoting element
                    XmlNode remotingNode = XmlNodeHelper.SelectSingleNode("remoting", configNode);
                    m_nWebToTaskServerRemotingPort = XmlNodeHelper.GetAttrInt(remotingNode, "webToTaskServerRemotingPort");
                    m_nTaskServerToDataLoaderRemotingPort = XmlNodeHelper.GetAttrInt(remotingNode, "taskServerToDataLoaderRemotingPort");
                    m_nTickleServiceRemotingPort = XmlNodeHelper.GetAttrInt(remotingNode, "tickleServiceRemotingPort");
                    m_bUseEnhancedParameterSecurity = XmlNodeHelper.GetAttrBool(remotingNode, "useEnhancedParameterSecurity", false);
                }
                catch (XmlItemNotFoundException)
                {
                }
            }

            if ((exportOptions & ExportOptions.Base) != 0)
            {
                // Restart services element
                XmlNode restartServicesNode = configNode.SelectSingleNode("restartServices");
                // The XmlNode method returns null when the element is absent, so a missing
                // restartServices element leaves the current setting unchanged.
                if (restartServicesNode != null)
                {
                    m_bRestartServicesAutomatically = XmlNodeHelper.GetAttrBool(restartServicesNode, "automatic", false);
                }

                // Computers element
                XmlNode computersNode = configNode.SelectSingleNode("computers");
                if (computersNode != null)
                {
                    // Missing attributes fall back to 5000 and true, not to the current values,
                    // even under UpdateFromXml.
                    m_maxComputers = XmlNodeHelper.GetAttrInt(computersNode, "maxComputers", 5000);
                    m_bAllowExceedMaxComputersIfLastResort = XmlNodeHelper.GetAttrBool(computersNode, "allowExceedMaxComputersIfLastResort", true);
                    if ((exportOptions & ExportOptions.Advanced) != 0)
                    {
                        _limitMaxClientsCountStrictly = XmlNodeHelper.GetAttrBool(computersNode, "limitMaxClientsCountStrictly", false);
                    }
                }
            }
            else if ((exportOptions & ExportOptions.Advanced) != 0)
            {
                // Computers element
                XmlNode computersNode = XmlNodeHelper.SelectSingleNode("computers", configNode);
                // The result is null-checked, so a missing computers element leaves the
                // strict-limit flag unchanged.
                if (computersNode != null)
                {
                    _limitMaxClientsCountStrictly = XmlNodeHelper.GetAttrBool(computersNode, "limitMaxClientsCountStrictly", false);
                }
            }

            if ((exportOptions & ExportOptions.Advanced) != 0)
            {
                // Task server web site element
                XmlNode tsWebSite = configNode.SelectSingleNode("tsWebSite");
                if (tsWebSite != null)
                {
                    // Both values are replaced whenever tsWebSite exists. When it is absent,
                    // TsWebSite and TsPreferredHostname keep their current values.
                    TsWebSite = XmlNodeHelper.GetAttr(tsWebSite, "url", true);
                    // preferred hostname is optional
                    TsPreferredHostname = XmlNodeHelper.GetAttr(tsWebSite, "preferredHostname", true);
                }
            }

            // TaskDownload element
            if ((exportOptions & ExportOptions.Base) != 0)
            {
                XmlNode taskDownloadNode = XmlNodeHelper.SelectSingleNode("taskDownload", configNode);
                // Set through TaskUpdateIntervalMSec so its 10-second floor applies; a missing
                // attribute falls back to the 3-minute default.
                TaskUpdateIntervalMSec = XmlNodeHelper.GetAttrInt(taskDownloadNode, "taskUpdateIntervalMSec", 1000*60*3);
            }

            if ((exportOptions & ExportOptions.Advanced) != 0)
            {
                // RemoteClientTaskManager element
                XmlNode remoteClientTaskManagerNode = configNode.SelectSingleNode("remoteClientTaskManager");
                if (remoteClientTaskManagerNode != null)
                {
                    // A missing attribute gives 10, not the current value.
                    MaxTaskInstancesPerMachine = XmlNodeHelper.GetAttrInt(remoteClientTaskManagerNode, "maxTaskInstancesPerMachine", 10);
                }

                // TaskExecutionEngine element
                XmlNode taskExecutionEngineNode = configNode.SelectSingleNode("taskExecutionEngine");
                if (taskExecutionEngineNode != null)
                {
                    // CleanupIntervalSec and CacheReleaseSec fall back to fixed 300 and 30 when
                    // absent and pass through their setters' floors, so under UpdateFromXml a
                    // missing cacheReleaseSec resets to 30. The thread and request limits fall
                    // back to their current values, so missing attributes leave them as they were.
                    CleanupIntervalSec = XmlNodeHelper.GetAttrInt(taskExecutionEngineNode, "cleanupIntervalSec", 300);
                    MaxThreads = XmlNodeHelper.GetAttrInt(taskExecutionEngineNode, "maxThreads", MaxThreads);
                    MaxTerminatingTaskThreads = XmlNodeHelper.GetAttrInt(taskExecutionEngineNode, "maxTerminatingTaskThreads", MaxTerminatingTaskThreads);
                    MaxServerTaskThreads = XmlNodeHelper.GetAttrInt(taskExecutionEngineNode, "maxServerTaskThreads", MaxServerTaskThreads);
                    MaxClientTaskThreads = XmlNodeHelper.GetAttrInt(taskExecutionEngineNode, "maxClientTaskThreads", MaxClientTaskThreads);
                    MaxTaskInstanceRequests = XmlNodeHelper.GetAttrInt(taskExecutionEngineNode, "maxTaskInstanceRequests", MaxTaskInstanceRequests);
                    // The value read passes through the setter, so 0 or a negative number in the
                    // XML is stored as -1.
                    MaxTaskInstanceRequestQuery = XmlNodeHelper.GetAttrInt(taskExecutionEngineNode, "maxTaskInstanceRequestQuery", MaxTaskInstanceRequestQuery);
                    CacheReleaseSec = XmlNodeHelper.GetAttrInt(taskExecutionEngineNode, "cacheReleaseSec", 30);
                }
            }
        }

        #endregion
	}
}
