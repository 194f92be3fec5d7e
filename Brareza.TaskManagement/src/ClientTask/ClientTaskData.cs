/*
 * Holds the identity of one client task instance and serializes it to and from XML. The identity
 * covers its own, parent, version and resource GUIDs, instance type, executor, task name, input
 * parameters and a server-task flag. Each record writes itself as one element with attributes plus
 * an inputParameters child. The collection keys records by TaskInstanceGuid, writes them as
 * taskInstance elements in sorted key order and reads them back from that element name. The
 * extension methods build short quoted labels from a record's name and GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.ClientTask
{
	public class ClientTaskInstanceReplicationData
	{
		/// <summary>
		/// GUIDs start at their Empty values and strings as empty, so ToXml and ToString have a
		/// value for each of these even after the parameterless constructor.
		/// </summary>
		protected TaskInstanceGuid m_taskInstanceGuid = TaskInstanceGuid.EmptyInstance;
		protected BrarezaResourceGuid m_resourceGuid = BrarezaResourceGuid.EmptyResource;
		protected TaskVersionGuid m_taskVersionGuid = TaskVersionGuid.EmptyTask;
		protected TaskInstanceGuid m_parentTaskInstanceGuid = TaskInstanceGuid.EmptyInstance;
		protected string m_instanceType = string.Empty;
		protected string m_executedBy = string.Empty;
		protected string m_taskName = string.Empty;
		
		/// <summary>
		/// Has no initializer: after the parameterless constructor it stays null until
		/// InputParameters is set or FromXml runs, and ToString reads its Count.
		/// </summary>
		protected SerializedParameterCollection m_inputParameters;
        /// <summary>
        /// Written as the isServerTypeTask attribute; the obsolete constructor always passes false.
        /// </summary>
        protected bool m_isServerTypeTask;

		/// <summary>
		/// A ClientTaskInstance Guid (aka ExecutionGuid).  may be empty when first sending a task to
		/// a client, but will have a valid value when reported back.
		/// </summary>
		/// <value>The id.</value>
		public TaskInstanceGuid TaskInstanceGuid
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get
			{
				return m_taskInstanceGuid;
			}
			set
			{
				m_taskInstanceGuid = value;
			}
		}

		/// <summary>
		/// The Guid of the resource.  For non-Server Tasks, this is the Guid of the Brareza Agent
		/// for the platform the task is executing.  For Server Tasks, this Guid will be empty.
		/// </summary>
		/// <value>The resource GUID.</value>
		public BrarezaResourceGuid ResourceGuid
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get
			{
				return m_resourceGuid;
			}
			set
			{
				m_resourceGuid = value;
			}
		}

		/// <summary>
		/// The Guid of the task version to execute
		/// </summary>
		/// <value>The task GUID.</value>
		public TaskVersionGuid TaskVersionGuid
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get
			{
				return m_taskVersionGuid;
			}
			set
			{
				m_taskVersionGuid = value;
			}
		}

		/// <summary>
		/// Written as parentTaskInstanceGuid and stays EmptyInstance unless a constructor, the
		/// setter or FromXml assigns it.
		/// </summary>
		public TaskInstanceGuid ParentTaskInstanceGuid
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get
			{
				return m_parentTaskInstanceGuid;
			}
			set
			{
				m_parentTaskInstanceGuid = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of instance.
		/// </summary>
		/// <value>The type of the instance.</value>
		public string InstanceType
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get
			{
				return m_instanceType;
			}
			set
			{
				m_instanceType = value;
			}
		}

		public string ExecutedBy
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get
			{
				return m_executedBy;
			}
			set
			{
				m_executedBy = value;
			}
		}

		public string TaskName
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get
			{
				return m_taskName;
			}
			set
			{
				m_taskName = value;
			}
		}

		/// <summary>
		/// Gets or sets the input parameters.
		/// </summary>
		/// <value>The input parameters.</value>
		public SerializedParameterCollection InputParameters
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get
			{
				return m_inputParameters;
			}
			set
			{
				m_inputParameters = value;
			}
		}

        public bool IsServerTypeTask
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                return m_isServerTypeTask;
            }
            set
            {
                m_isServerTypeTask = value;
            }
        }


		/// <summary>
		/// Leaves every field at its initializer; the setters or FromXml fill it in afterwards.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public ClientTaskInstanceReplicationData()
		{
		}

        /// <summary>
        /// Forwards to the full constructor with isServerTypeTask false, so records built through
        /// it serialize isServerTypeTask as False.
        /// </summary>
        [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Use the constructor with new parameter is \"isServerTypeTask\"")]
        public ClientTaskInstanceReplicationData(TaskInstanceGuid taskInstanceGuid, TaskInstanceGuid parentTaskInstanceGuid,
                                         TaskVersionGuid taskVersionGuid, BrarezaResourceGuid resourceGuid,
                                         string instanceType, string executedBy, string taskName, SerializedParameterCollection inputParameters)
            : this(taskInstanceGuid, parentTaskInstanceGuid, taskVersionGuid, resourceGuid, instanceType, executedBy, taskName, inputParameters, false)
        {
        }

		/// <summary>
		/// Stores each argument as given, with no validation or null checks.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
        public ClientTaskInstanceReplicationData(TaskInstanceGuid taskInstanceGuid, TaskInstanceGuid parentTaskInstanceGuid,
                                         TaskVersionGuid taskVersionGuid, BrarezaResourceGuid resourceGuid,
                                         string instanceType, string executedBy, string taskName, SerializedParameterCollection inputParameters, bool isServerTypeTask)
		{
			m_taskInstanceGuid = taskInstanceGuid;
			m_parentTaskInstanceGuid = parentTaskInstanceGuid;
			m_taskVersionGuid = taskVersionGuid;
            m_resourceGuid = resourceGuid;
			m_instanceType = instanceType;
			m_inputParameters = inputParameters;
			m_executedBy = executedBy;
			m_taskName = taskName;
            m_isServerTypeTask = isServerTypeTask;
		}

		/// <summary>
		/// Writes one element named nodeName with eight attributes, then the input parameters as
		/// its inputParameters child. The attributes have to come first, because XmlWriter accepts
		/// attributes only before an element's content. isServerTypeTask comes from bool.ToString,
		/// so it reads True or False.
		/// </summary>
		public virtual void ToXml(XmlWriter wr, string nodeName)
		{
			using (new ElementWriter(wr, nodeName))
			{
				wr.WriteAttributeString("taskInstanceGuid", m_taskInstanceGuid.ToString());
				wr.WriteAttributeString("parentTaskInstanceGuid", m_parentTaskInstanceGuid.ToString());
				wr.WriteAttributeString("taskVersionGuid", m_taskVersionGuid.ToString());
				wr.WriteAttributeString("resourceGuid", m_resourceGuid.ToString());
				wr.WriteAttributeString("instanceType", m_instanceType);
				wr.WriteAttributeString("executedBy", m_executedBy);
				wr.WriteAttributeString("taskName", m_taskName);
                wr.WriteAttributeString("isServerTypeTask", m_isServerTypeTask.ToString());

				m_inputParameters.ToXmlWriter(wr, "inputParameters");
			}
		}

		/// <summary>
		/// Reads back the attributes ToXml writes and overwrites every field. Input parameters are
		/// always replaced by a new collection, so any earlier parameters are dropped. Without an
		/// inputParameters child the collection stays empty rather than null.
		/// </summary>
		public virtual void FromXml(XmlNode taskInstanceNode)
		{
			this.m_taskInstanceGuid = new TaskInstanceGuid(XmlNodeHelper.GetAttr(taskInstanceNode, "taskInstanceGuid"));
			this.m_parentTaskInstanceGuid = new TaskInstanceGuid(XmlNodeHelper.GetAttr(taskInstanceNode, "parentTaskInstanceGuid"));
			this.m_taskVersionGuid = new TaskVersionGuid(XmlNodeHelper.GetAttr(taskInstanceNode, "taskVersionGuid"));
			this.m_resourceGuid = new BrarezaResourceGuid(XmlNodeHelper.GetAttr(taskInstanceNode, "resourceGuid"));
			this.m_instanceType = XmlNodeHelper.GetAttr(taskInstanceNode, "instanceType");
			this.m_executedBy = XmlNodeHelper.GetAttr(taskInstanceNode, "executedBy");
			this.m_taskName = XmlNodeHelper.GetAttr(taskInstanceNode, "taskName");
            this.m_isServerTypeTask = XmlNodeHelper.GetAttrBool(taskInstanceNode, "isServerTypeTask");

			this.m_inputParameters = new SerializedParameterCollection();
			// A bare name in SelectSingleNode matches only a direct child element of
			// taskInstanceNode.
			XmlNode inputParametersNode = taskInstanceNode.SelectSingleNode("inputParameters");
			if (inputParametersNode != null)
			{
				// The reader spans only the inputParameters subtree and gets the same element name
				// ToXml wrote.
				using (XmlNodeReader xr = new XmlNodeReader(inputParametersNode))
				{
					this.m_inputParameters.FromXml(xr, "inputParameters");
				}
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="System.Object"/>.</returns>
		public override string ToString()
		{
			// Builds a one-line summary of every field. Parameters appear only as a count, e.g.
			// "..., TaskName: Backup, 3 InputParameters, isServerTypeTask: False )".
			StringBuilder sb = new StringBuilder(1000);
			sb.Append("Instance( TaskInstanceGuid: ");
			sb.Append(TaskInstanceGuid);
			sb.Append(", ParentTaskInstanceGuid: ");
			sb.Append(ParentTaskInstanceGuid);
			sb.Append(", TaskVersionGuid: ");
			sb.Append(TaskVersionGuid);
			sb.Append(", ResourceGuid: ");
			sb.Append(ResourceGuid);
			sb.Append(", InstanceType: ");
			sb.Append(InstanceType);
			sb.Append(", ExecutedBy: ");
			sb.Append(ExecutedBy);
			sb.Append(", TaskName: ");
			sb.Append(TaskName);
			sb.Append(", ");
			sb.Append(InputParameters.Count);
			sb.Append(" InputParameters, isServerTypeTask: ");
			sb.Append(IsServerTypeTask + " )");
			return sb.ToString();
		}
	}


	/// <summary>
	/// Maps a TaskInstanceGuid to its record. FromXml keys each record by its own TaskInstanceGuid;
	/// entries added directly carry whatever key the caller chose.
	/// </summary>
	public class ClientTaskInstanceReplicationDataCollection : Dictionary<TaskInstanceGuid, ClientTaskInstanceReplicationData>
	{
		public ClientTaskInstanceReplicationDataCollection()
		{
		}

		public ClientTaskInstanceReplicationDataCollection(int capacity)
			: base(capacity)
		{
		}

		/// <summary>
		/// Dumps the collection to the specified XmlWriter
		/// </summary>
		/// <param name="writer">The XmlWriter object into which the collection will be written</param>
		/// <param name="nodeName">The XML element name of this collection</param>
		public virtual void ToXml(XmlWriter writer, string nodeName)
		{
			// Rejects a null writer and a null or empty element name before anything is written.
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			if (string.IsNullOrEmpty(nodeName))
			{
				throw new ArgumentNullException("nodeName");
			}

			// Copying into a SortedDictionary orders the output by TaskInstanceGuid's comparison
			// rather than dictionary enumeration order, so equal contents give identical XML.
			SortedDictionary<TaskInstanceGuid, ClientTaskInstanceReplicationData> sorted = new SortedDictionary<TaskInstanceGuid, ClientTaskInstanceReplicationData>();
			foreach (KeyValuePair<TaskInstanceGuid, ClientTaskInstanceReplicationData> pair in this)
			{
				sorted[pair.Key] = pair.Value;
			}

			using (new ElementWriter(writer, nodeName))
			{
				foreach (TaskInstanceGuid guid in sorted.Keys)
				{
					ClientTaskInstanceReplicationData clientTaskData = sorted[guid];
					// Null values are skipped, so the element may hold fewer taskInstance children
					// than Count.
					if (clientTaskData != null)
					{
						clientTaskData.ToXml(writer, "taskInstance");
					}
				}
			}
		}

		/// <summary>
		/// Adds one record per node, keyed by the GUID read from that node. Existing entries are
		/// kept. A GUID already present, including a repeat within the same list, replaces the
		/// earlier record through the indexer instead of throwing as Add would.
		/// </summary>
		public virtual void FromXml(XmlNodeList taskInstanceNodes)
		{
			if (taskInstanceNodes == null)
			{
				throw new ArgumentNullException(nameof(taskInstanceNodes));
			}
			foreach (XmlNode taskInstanceNode in taskInstanceNodes)
			{
				ClientTaskInstanceReplicationData clientTaskData = new ClientTaskInstanceReplicationData();
				clientTaskData.FromXml(taskInstanceNode);
				base[clientTaskData.TaskInstanceGuid] = clientTaskData;
			}
		}

		/// <summary>
		/// Takes only direct taskInstance children of node, the element name ToXml writes, and
		/// passes them to the list overload; a node with none adds nothing.
		/// </summary>
		public virtual void FromXml(XmlNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			XmlNodeList taskInstanceNodes = node.SelectNodes("taskInstance");
			if (taskInstanceNodes != null)
			{
				FromXml(taskInstanceNodes);
			}
		}

		/// <summary>
		/// Merges another collection into this one. Keys present in both take the argument's
		/// record, and all other keys are kept. Records are shared by reference, not copied, so
		/// later changes to one show in both collections.
		/// </summary>
		public void AddOrReplace(ClientTaskInstanceReplicationDataCollection collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException(nameof(collection));
			}
			foreach (KeyValuePair<TaskInstanceGuid, ClientTaskInstanceReplicationData> pair in collection)
			{
				base[pair.Key] = pair.Value;
			}
		}
	}

	/// <summary>
	/// Each method puts the task name in single quotes, with &lt;empty&gt; when it is null or
	/// empty, then GUIDs in parentheses. For example, TaskName "Backup" gives 'Backup' (version
	/// GUID) from NameVersionGuid.
	/// </summary>
	internal static class ClientTaskInstanceReplicationDataExtensions
	{
		public static string NameVersionGuid(this ClientTaskInstanceReplicationData me)
		{
			string name = string.IsNullOrEmpty(me.TaskName) ? "<empty>" : me.TaskName;
			return "'" + name + "' (" + me.TaskVersionGuid + ")";
		}

		public static string NameInstanceGuid(this ClientTaskInstanceReplicationData me)
		{
			string name = string.IsNullOrEmpty(me.TaskName) ? "<empty>" : me.TaskName;
			return "'" + name + "' (" + me.TaskInstanceGuid + ")";
		}

		/// <summary>
		/// Lists the instance GUID first, then the version GUID, separated by a comma and a space.
		/// </summary>
		public static string NameInstanceVersionGuid(this ClientTaskInstanceReplicationData me)
		{
			string name = string.IsNullOrEmpty(me.TaskName) ? "<empty>" : me.TaskName;
			return "'" + name + "' (" + me.TaskInstanceGuid + ", " + me.TaskVersionGuid + ")";
		}
	}
}
