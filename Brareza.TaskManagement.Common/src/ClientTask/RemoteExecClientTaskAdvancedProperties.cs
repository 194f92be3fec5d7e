using System;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;
using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Logging;
using Brareza.TaskManagement.Common.ClientTask.Platforms;

namespace Brareza.TaskManagement.Common.ClientTask
{
	/// <summary>
	/// the advanced properties that relate to how a task is executed on a remote client
	/// </summary>
	public class RemoteExecClientTaskAdvancedProperties
	{
		#region TaskInterruptabilityStatus enumerator

		public enum TaskInterruptabilityStatus
		{
			TRUE,
			FALSE,
			DEFAULT
		}

		#endregion

		[Obsolete("Not used anymore. Will be removed after 7.5 SP1. Please use the property 'TaskKillProperties.MaxRunTimeInMinutes' instead.")]
		protected int m_maxRunTimeInMinutes = 60; // MaxRunTimeInMinutes will be removed after 7.5 SP1 (use TaskKillProperties.MaxRunTimeInMinutes instead)
		[Obsolete("Not used anymore. Will be removed after 7.5 SP1. Please use the property 'TaskKillProperties.KillTaskAfterMaxMinutes' instead.")]
		protected bool m_killTaskAfterMaxMinutes = true; // KillTaskAfterMaxMinutes will be removed after 7.5 SP1 (use TaskKillProperties.KillTaskAfterMaxMinutes instead)
		protected ClientTaskCompatibility m_taskCompatibility = ClientTaskCompatibility.Exclusive;
		protected Guid m_configuredPlatformProviderGuid = Guid.Empty;
		protected PlatformInformation m_configuredRequiredPlatform;
		protected string m_configuredPlatformProviderXml = string.Empty;
		protected TaskInterruptabilityStatus m_interruptable = TaskInterruptabilityStatus.DEFAULT;
		private bool _preventComputerFromSleeping;
        protected ClientTaskPriority m_priority = ClientTaskPriority.Normal;
        /// <summary>
        /// Default is to kill the task after 60 minutes.
        /// </summary>
        private TaskKillProperties _taskKillProperties = new TaskKillProperties
            {
                KillAfterMaxMinutes = true,
                MaxRunTimeInMinutes = 60
            };

	    public bool PreventComputerFromSleeping
	    {
	        get
	        {
	            return _preventComputerFromSleeping;
	        }
	        set
	        {
	            _preventComputerFromSleeping = value;
	        }
	    }

        /// <summary>
        /// Task priority property
        /// </summary>
        public ClientTaskPriority Priority
        {
            get { return m_priority; }
            set { m_priority = value; }
        }

		/// <summary>
		/// Defines whether or not a client task can run in conjunction with another task on a client computer.
		/// </summary>
		public ClientTaskCompatibility TaskCompatibility
		{
			get
			{
				return m_taskCompatibility;
			}
			set
			{
				m_taskCompatibility = value;
			}
		}

        /// <summary>
        /// Defines the TaskKillProperties. The KillTaskAfterMaxMinutes and MaxRunTimeInMinutes properties are stored in this class
        /// </summary>
		public TaskKillProperties TaskKillProperties
		{
		    get { return _taskKillProperties; }
		    set { _taskKillProperties = value; }
		}

        /// <summary>
        /// will be removed after 7.5 SP1. please use the property 'TaskKillProperties.MaxRunTimeInMinutes' instead.
        /// </summary>
        [Obsolete("Will be removed after 7.5 SP1. Please use the property 'TaskKillProperties.MaxRunTimeInMinutes' instead.")]
        public int MaxRunTimeInMinutes
		{
			get
			{
                // These obsolete properties forward to TaskKillProperties, not to the obsolete
                // fields, so old and new callers share one value.
                return _taskKillProperties.MaxRunTimeInMinutes;
			}
			set
			{
		        _taskKillProperties.MaxRunTimeInMinutes = value;
			}
		}

        /// <summary>
        /// will be removed after 7.5 SP1. please use the property 'TaskKillProperties.KillTaskAfterMaxMinutes' instead.
        /// </summary>
        [Obsolete("Will be removed after 7.5 SP1. Please use the property 'TaskKillProperties.KillTaskAfterMaxMinutes' instead.")]
        public bool KillTaskAfterMaxMinutes
        {
            get
            {
                return _taskKillProperties.KillAfterMaxMinutes;
            }
            set
            {
                _taskKillProperties.KillAfterMaxMinutes = value;
            }
        }

		/// <summary>
		/// The guid of the provider selected. Can be <see cref="Guid.Empty" /> to indicate no platform restrictions on task execution.
		/// </summary>
		public Guid ConfiguredPlatformProviderGuid
		{
			get
			{
				return m_configuredPlatformProviderGuid;
			}
			set
			{
				m_configuredPlatformProviderGuid = value;
			}
		}

		/// <summary>
		/// platform definition object.   Contains information used by the client task agent to determine
		/// if the platform on the machine is correct.
		/// </summary>
		public PlatformInformation ConfiguredRequiredPlatform
		{
			get
			{
				return m_configuredRequiredPlatform;
			}
			set
			{
				m_configuredRequiredPlatform = value;
			}
		}

		/// <summary>
		/// The platform provider data.
		/// </summary>
		public string ConfiguredPlatformProviderXml
		{
			get
			{
				return m_configuredPlatformProviderXml;
			}
			set
			{
				m_configuredPlatformProviderXml = value;
			}
		}

		/// <summary>
		/// Flag that determines if a task is interruptable when a computer resource is shut down.
		/// </summary>
		public TaskInterruptabilityStatus Interruptable
		{
			get
			{
				return m_interruptable;
			}
			set
			{
				m_interruptable = value;
			}
		}

		/// <summary>
		/// Writes this object to a XmlTextWriter
		/// </summary>
		/// <param name="wr">XmlTextWriter that recieves the XML data</param>
		/// <param name="root">The tag that this object will be contained within.</param>
		public void ToXml(XmlTextWriter wr, string root)
		{
			using (new ElementWriter(wr, root))
			{
				using (new ElementWriter(wr, "priority"))
				{
					wr.WriteAttributeString("value", m_priority.ToString());
					wr.WriteAttributeString("compatibility", m_taskCompatibility.ToString());
				}

				using (new ElementWriter(wr, "preventComputerFromSleeping"))
				{
					// Invariant culture keeps "True"/"False" the same on any machine locale.
					wr.WriteAttributeString("value", _preventComputerFromSleeping.ToString(CultureInfo.InvariantCulture));
				}

				_taskKillProperties.ToXml(wr);

				using (new ElementWriter(wr, "interruptable"))
				{
					wr.WriteAttributeString("value", m_interruptable.ToString());
				}

				SavePlatformProperties(wr);
			}
		}

		/// <summary>
		/// Loads the properties from xml.
		/// </summary>
		/// <param name="r">XmlTextReader pointer.</param>
		/// <param name="root">The expect xml reader pointer state.</param>
		public void FromXml(XmlReader r, string root)
		{
			// The reader moves forward through nodes in the order ToXml writes them: root,
			// priority, preventComputerFromSleeping, kill properties, interruptable, platform.
			// Reordering either method breaks loading of stored XML.
			XmlTextReaderHelper.MoveToExpectedNode(r, root);

			XmlTextReaderHelper.MoveToExpectedNode(r, "priority");
			// Enum values are written by name with ToString and parsed case-insensitively here, so
			// renaming a member makes stored XML unreadable.
			m_priority = (ClientTaskPriority) Enum.Parse(typeof (ClientTaskPriority), XmlNodeHelper.GetAttr(r, "value"), true);
			string compatibilityAttr;
			if (XmlNodeHelper.TryGetAttr(r, "compatibility", out compatibilityAttr))
			{
				m_taskCompatibility = (ClientTaskCompatibility) Enum.Parse(typeof (ClientTaskCompatibility), compatibilityAttr, true);
			}
			else
			{
				// When the "compatibility" attribute is absent, the older "exclusive" flag is used
				// instead. True is cast to the enum value 1 and false to 0, so the numeric values
				// of ClientTaskCompatibility must not change or old XML will load differently.
				m_taskCompatibility = (ClientTaskCompatibility) ( XmlNodeHelper.GetAttrBool(r, "exclusive") ? 1 : 0);
			}
			
			// This element is optional. When it is absent the field keeps its current value, which
			// is false on a new instance.
			if (XmlTextReaderHelper.MoveToExpectedNodeNE(r, "preventComputerFromSleeping"))
			{
				_preventComputerFromSleeping = XmlNodeHelper.GetAttrBool(r, "value", false);
			}

			// Replaces the whole kill properties object, so the 60-minute defaults from the field
			// initializer only survive if Parse supplies them.
			_taskKillProperties = TaskKillProperties.Parse(r);

			// This element is optional. When it is absent Interruptable keeps its current value,
			// which is DEFAULT on a new instance.
			if (XmlTextReaderHelper.MoveToExpectedNodeNE(r, "interruptable"))
			{
				m_interruptable = (TaskInterruptabilityStatus) Enum.Parse(typeof (TaskInterruptabilityStatus), XmlNodeHelper.GetAttr(r, "value"), true);
			}

			LoadPlatformProperties(r);
		}

		/// <summary>
		/// Loads the properties from xml.
		/// </summary>
		/// <param name="node">XmlNode containing the XML.</param>
		/// <param name="root">The expected tag that this object instance will be loaded from.</param>
		public void FromXml(XmlNode node, string root)
		{
			// Accepts either the root element itself or a parent with it as a direct child. The
			// name match is exact and ordinal.
			var taskRoot = string.CompareOrdinal(root, node.Name) == 0 ? node : node.SelectSingleNode(root);

			if (taskRoot != null)
			{
				using (var nr = new XmlNodeReader(taskRoot))
					FromXml(nr, root);
			}
			else
			{
				// A missing section is not an error; this instance keeps its current values.
				SellarixLog.ReportInformational("Unable to find remote advanced properties at {0}, default settings will be used instead.", root);
			}
		}

		/// <summary>
		/// Parses XML from the specified <paramref name="node"/> and returns an instance of this class based on its content.
		/// </summary>
		/// <param name="node">XmlNode that leads to node that has content<paramref name="root"/></param>
		/// <param name="root">The expected xml tag that surrounds the content.</param>
		/// <returns>An instance of this class.</returns>
		public static RemoteExecClientTaskAdvancedProperties ParseXml(System.Xml.XmlNode node, string root)
		{
			RemoteExecClientTaskAdvancedProperties p = new RemoteExecClientTaskAdvancedProperties();
			p.FromXml(node, root);
			return p;
		}

		/// <summary>
		/// Load object from xml
		/// </summary>
		/// <param name="r">XmlTextReaderPointer</param>
		/// <param name="root">The expected xml tag that surrounds the content.</param>
		/// <returns>An instance of this class.</returns>
		public static RemoteExecClientTaskAdvancedProperties ParseXml(XmlTextReader r, string root)
		{
			RemoteExecClientTaskAdvancedProperties p = new RemoteExecClientTaskAdvancedProperties();
			p.FromXml(r, root);
			return p;
		}

		/// <summary>
		/// Virtual so that derived types can read further platform data. An override must consume
		/// exactly the nodes its SavePlatformProperties counterpart writes.
		/// </summary>
		protected virtual void LoadPlatformProperties(XmlReader r)
		{
			if (XmlTextReaderHelper.MoveToExpectedNodeNE(r, "platform"))
			{
				// Once a platform element exists, its guid attribute is required. A missing or
				// malformed value makes the Guid constructor throw.
				m_configuredPlatformProviderGuid= new Guid(r.GetAttribute("configuredProviderGuid"));

				// configuredProviderXml is only looked for inside configuredRequiredPlatform. This
				// mirrors SavePlatformProperties, which writes it only when a required platform is
				// set.
				if (XmlTextReaderHelper.MoveToExpectedNodeNE(r, "configuredRequiredPlatform"))
				{
					m_configuredRequiredPlatform = PlatformInformation.ParseXml(r, "platformInfo");

					if (XmlTextReaderHelper.MoveToExpectedNodeNE(r, "configuredProviderXml"))
					{
						// ReadInnerXml returns the markup that WriteRaw stored, so the provider
						// data round-trips as XML and not as escaped text.
						m_configuredPlatformProviderXml = r.ReadInnerXml();
					}
				}
			}
		}

		protected virtual void SavePlatformProperties(XmlTextWriter xmlBuilder)
		{
			// The platform element and its guid are written even when the guid is Guid.Empty,
			// meaning no platform restriction.
			using (new ElementWriter(xmlBuilder, "platform"))
			{
				xmlBuilder.WriteAttributeString("configuredProviderGuid", m_configuredPlatformProviderGuid.ToString());

				if (m_configuredRequiredPlatform != null)
				{
					using (new ElementWriter(xmlBuilder, "configuredRequiredPlatform"))
					{
						m_configuredRequiredPlatform.ToXml(xmlBuilder, "platformInfo");

						if (string.Empty != m_configuredPlatformProviderXml)
						{
							using (new ElementWriter(xmlBuilder, "configuredProviderXml"))
							{
								xmlBuilder.WriteRaw(m_configuredPlatformProviderXml);
							}
						}
					}
				}
			}
		}
	}
}
