using System;
using System.Data;
using System.Collections.Generic;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.DotNetLib.Logging;
using Log = Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Collections;
using Microsoft.Win32.SafeHandles;

namespace Brareza.TaskManagement.Common.Data
{
    /// <summary>
    /// Common base-class for various types of Job and Task execution instance
    /// </summary>
    public abstract class BaseTaskExecutionInstance : IDisposable, IBaseTaskExecutionInstanceV3, ITsResourceMergeHandler
    {
        #region Protected members

        /// <summary>
        /// Null means the kind is unknown. This class never sets it, so it stays null unless a
        /// derived class assigns it.
        /// </summary>
        protected bool? FlagIsJob = default(bool?);
        protected string m_executionInstanceName = string.Empty;
        protected JobNodeGuid m_jobNodeGuid = JobNodeGuid.EmptyNode;
        protected BrarezaResourceGuid m_resourceGuid = BrarezaResourceGuid.EmptyResource;
        protected ParameterValueCollection m_outputPropertyValues = new ParameterValueCollection();
        protected ParameterValueCollection m_inputParameterValues = new ParameterValueCollection();
        protected TaskVersionGuid m_taskVersionGuid = TaskVersionGuid.EmptyTask;
        protected Guid m_parentTaskInstanceGuid = Guid.Empty;
        /// <summary>
        /// Each new object gets a fresh random id, which OnLoad replaces with the id from the row.
        /// </summary>
        protected TaskInstanceGuid m_taskInstanceGuid = new TaskInstanceGuid(System.Guid.NewGuid());
        protected int m_result = -1;
        protected bool m_success;
        protected string m_instanceType = "Server";
        protected Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> m_childInstances = null;
        protected TaskInstanceStatus m_instanceStatus;
        protected TaskExecutionInstanceType m_internalInstanceType = TaskExecutionInstanceType.Server;

        #endregion Protected members

        #region Protected abstract methods

        /// <summary>
        /// Abstract method that loads the child instance list
        /// </summary>
        /// <returns></returns>
        protected abstract Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> LoadChildInstances();

        /// <summary>
        /// Abstract method that loads the list of input parameter values
        /// </summary>
        protected abstract void LoadInputParameterValues();

        /// <summary>
        /// Abstract method that loads the list of output property values
        /// </summary>
        protected abstract void LoadOutputPropertyValues();

        #endregion Protected abstract methods

        #region Public loader

        public abstract void Load(TaskInstanceGuid taskInstanceGuid);
        public abstract void Load(TaskInstanceGuid parentTaskInstanceGuid, JobNodeGuid jobNodeGuid);
        #endregion Public loader

        #region Protected methods

        /// <summary>
        /// Derived types that keep extra load-on-demand state can override this to clear it as
        /// well.
        /// </summary>
        protected virtual void ResetInputAndOutputForLoadOnDemand()
        {
            m_inputParameterValues = null;
            m_outputPropertyValues = null;
        }

        /// <summary>
        /// Convert a raw database value into a <see cref="System.DateTime"/>, supporting nulls
        /// </summary>
        /// <param name="val">database value to convert</param>
        /// <returns>a <see cref="DateTime"/> the value can be represented as</returns>
        protected virtual DateTime GetTimeValue(object val)
        {
            // A DBNull value yields DateTime.MinValue, so callers must treat MinValue as "no time
            // recorded". A C# null also converts to MinValue.
            DateTime d = DateTime.MinValue;
            if (!(DBNull.Value == val))
            {
                d = Convert.ToDateTime(val);
            }
            return d;
        }

        #endregion Protected methods

        #region Public properties

        /// <summary>
        /// Brareza Resource Guid - for example, the Computer Resource if the instance
        /// is on the Client Machine
        /// </summary> 
        public virtual BrarezaResourceGuid ResourceGuid
        {
            get { return m_resourceGuid; }
        }

        /// <summary>
        /// Task instance Guid
        /// </summary>
        public virtual TaskInstanceGuid TaskInstanceGuid
        {
            get { return m_taskInstanceGuid; }
        }

        /// <summary>
        /// Task instance Guid of the parent
        /// </summary>
        public virtual Guid ParentTaskInstanceGuid
        {
            get { return m_parentTaskInstanceGuid; }
        }

        /// <summary>
        /// Task instance name
        /// </summary>
        public virtual string Name
        {
            get { return m_executionInstanceName; }
        }

        /// <summary>
        /// To check if the instance is a Job or not
        /// </summary>
        public virtual bool? IsJob
        {
            get { return FlagIsJob; }
        }

        /// <summary>
        /// Task version Guid
        /// </summary>
        public virtual TaskVersionGuid TaskVersionGuid
        {
            get { return m_taskVersionGuid; }
        }

        /// <summary>
        /// Instance Job Node Guid
        /// </summary>
        public virtual JobNodeGuid JobNodeGuid
        {
            get { return m_jobNodeGuid; }
        }

        /// <summary>
        /// Task Input parameter values
        /// </summary>
        public virtual ParameterValueCollection InputParameterValues
        {
            get
            {
                // Null means "not loaded yet". LoadInputParameterValues is expected to assign
                // m_inputParameterValues. Setting the property to null forces a reload on the next
                // read.
                if (m_inputParameterValues == null)
                {
                    LoadInputParameterValues();
                }

                return m_inputParameterValues;
            }
            set
            {
                m_inputParameterValues = value;
            }
        }

        /// <summary>
        /// Task Output property values
        /// </summary>
        public virtual ParameterValueCollection OutputPropertyValues
        {
            get
            {
                // Same load-on-demand rule as InputParameterValues: the loader must assign
                // m_outputPropertyValues.
                if (m_outputPropertyValues == null)
                {
                    LoadOutputPropertyValues();
                }

                return m_outputPropertyValues;
            }
        }

        /// <summary>
        /// Instance status
        /// </summary>
        public virtual TaskInstanceStatus InstanceStatus
        {
            get { return m_instanceStatus; }
        }

        /// <summary>
        /// Task succeeded or not
        /// </summary>
        public bool Success
        {
            get { return m_success; }
        }

        /// <summary>
        /// Task Return code
        /// </summary>
        public int ReturnCode
        {
            // Routed through a virtual method so derived types can compute the code. The base
            // returns m_result, which is -1 until something assigns it.
            get { return GetReturnCode(); }
        }

        /// <summary>
        /// Gets the return code of the task execution.
        /// </summary>
        /// <returns></returns>
        protected virtual int GetReturnCode()
        {
            return m_result;
        }

        /// <summary>
        /// Child execution instances
        /// </summary>
        public virtual Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> ChildInstances
        {
            get
            {
                // The result is cached. If LoadChildInstances returns null, it is called again on
                // every access.
                if (m_childInstances == null)
                {
                    m_childInstances = LoadChildInstances();
                }

                return m_childInstances;
            }
        }

        /// <summary>
        /// Task instance type
        /// </summary>
        public virtual string InstanceType
        {
            get { return m_instanceType; }
        }

        #endregion Public properties

        #region OnLoad

        /// <summary>
        /// Event handler that should be used for retrieving task execution instance data from a dataset.
        /// </summary>
        /// <param name="dr"></param>
        public virtual void Load(DataRow dr)
        {
            OnLoad(dr);
        }

        protected virtual void OnLoadBegin()
        {
            // Nulling these makes the InputParameterValues and OutputPropertyValues getters reload
            // for the newly loaded row. Child instances are reset the same way, so a reused object
            // never reports another instance's data.
            ResetInputAndOutputForLoadOnDemand();
            m_jobNodeGuid = new JobNodeGuid();
            m_childInstances = null;
        }

        /// <summary>
        /// Order matters: OnLoadBegin must run first so cached values from a previously loaded row
        /// are dropped before the new row's fields are read.
        /// </summary>
        protected virtual void OnLoad(DataRow dr)
        {
            OnLoadBegin();
            m_taskInstanceGuid = new TaskInstanceGuid(dr["TaskInstanceGuid"].ToString());
            m_resourceGuid = new BrarezaResourceGuid(dr["ResourceGuid"].ToString());
            m_taskVersionGuid = new TaskVersionGuid(dr["TaskVersionGuid"].ToString());

            // The numeric column wins when both exist. Any value other than Server is reported as
            // "Client", so unknown enum values still yield one of the two strings.
            if (dr.Table.Columns.Contains("InstanceTypeInt"))
            {
                m_internalInstanceType = (TaskExecutionInstanceType)Convert.ToInt32(dr["InstanceTypeInt"]);
                m_instanceType = m_internalInstanceType == TaskExecutionInstanceType.Server ? "Server" : "Client";
            }
            else
            {
                m_instanceType = dr["InstanceType"].ToString();
                // Matching is case-insensitive, and any other text becomes Client. That includes a
                // DBNull value, whose ToString() is an empty string.
                m_internalInstanceType = String.Compare(m_instanceType, "Server", StringComparison.OrdinalIgnoreCase) == 0 ? TaskExecutionInstanceType.Server : TaskExecutionInstanceType.Client;
            }

            // Without this column the status keeps whatever it held before, either the default or
            // the previous row's value. Success is then derived from that stale status on the next
            // line.
            if (dr.Table.Columns.Contains("InstanceStatus"))
            {
                m_instanceStatus = (TaskInstanceStatus)Convert.ToInt32(dr["InstanceStatus"]);
            }

            m_success = m_instanceStatus.IsSucceeded();
            if (dr.Table.Columns.Contains("JobNodeGuid"))
            {
                OnLoadJobNodeGuid(dr);
            }

            if (dr.Table.Columns.Contains("ParentTaskInstanceGuid"))
            {
                OnLoadParentTaskInstanceGuid(dr);
            }
                    
        }

        #endregion OnLoad

        #region OnLoadParentTaskInstanceGuid

        protected virtual void OnLoadParentTaskInstanceGuid(DataRow dr)
        {
            // When the column is present it must hold a database null, which yields Guid.Empty, or
            // text that Guid can parse. An empty string throws FormatException.
            object parentValue = dr["ParentTaskInstanceGuid"];
            m_parentTaskInstanceGuid = DBNull.Value == parentValue ? Guid.Empty : new Guid(parentValue.ToString());
        }

        #endregion OnLoadParentTaskInstanceGuid

        #region OnLoadJobNodeGuid

        protected virtual void OnLoadJobNodeGuid(DataRow dr)
        {
            object guidValue = dr["JobNodeGuid"];
            // A null job node leaves the fresh JobNodeGuid that OnLoadBegin assigned.
            if (DBNull.Value != guidValue)
            {
                m_jobNodeGuid = new JobNodeGuid(guidValue.ToString());
            }
        }

        #endregion OnLoadJobNodeGuid
        
        #region ToString

        /// <summary>
        /// ToString() override (for debugging purposes only)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.NameInstanceVersionGuid();
        }

        #endregion ToString

        /// <summary />
        public virtual void OnMerge(ITsResourceMergeRequest req)
        {
            // The base only logs a warning that this type ignores merge requests. GetType() names
            // the concrete derived type in that warning.
            TsResourceMergeHelper.WarnMergeUnaware<Type>(GetType(), "task execution instance",
                "BaseTaskExecutionInstance.OnMerge",
                Log.LogHelper.BaseClientTaskReporting);
        }

        #region Dispose

        /// <remarks>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer and you should not reference 
        /// other objects. Only unmanaged resources can be disposed.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            //Take yourself off of the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Dispose
    }
}
