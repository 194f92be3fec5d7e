using System;
using Brareza.TaskManagement.Common.Jobs;

namespace Brareza.TaskManagement.Common
{
    /// <summary>
    /// Describes a variable that will be substituted at runtime if it is specified as a value in an input 
    /// parameter map.  The variable in this case is the output of another task, the JobNodeGuid determines which
    /// task node to pull the result from, and the propertyName indicates which specific output to substitute.
    /// 
    /// Only literal values or PreviousTaskOutputParameterValues are currently supported for input parameter values indexed
    /// by a specific task.
    /// </summary>
    [Serializable]
    public class PreviousTaskOutputParameterValue
    {
        /// <summary>
        /// Property to read from the task output
        /// </summary>
        protected string            m_propertyName;

        /// <summary>
        /// The guid of the node to read output from
        /// </summary>
        protected JobNodeGuid  m_jobNodeGuid;

        /// <summary>
        /// Accessor for job node guid
        /// </summary>
        public JobNodeGuid JobNodeGuid
        {
            get
            {
                return m_jobNodeGuid;
            }
            set
            {
                m_jobNodeGuid = value;
            }
        }

        /// <summary>
        /// Accessor for property name
        /// </summary>
        public string PropertyName
        {
            get
            {
                return m_propertyName;
            }
            set
            {
                m_propertyName = value;
            }
        }

        /// <summary>
        /// Simple constructor
        /// </summary>
        public PreviousTaskOutputParameterValue()
        {
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        /// <param name="jobNodeGuid"></param>
        /// <param name="propertyName"></param>
        public PreviousTaskOutputParameterValue(JobNodeGuid jobNodeGuid, string propertyName)
        {
            m_jobNodeGuid = jobNodeGuid;
            m_propertyName = propertyName;
        }

        /// <summary>
        /// Converts this into a string of the form nodeGuid.propertyName
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(JobNodeGuid, this.PropertyName);
        }

        /// <summary>
        /// Returns a string of the form guid.name
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        static internal string ToString(JobNodeGuid guid, string name)
        {
            // Produces "guid.name"; if name contains dots, a split on '.' gives back more than two
            // parts.
            return guid + "." + name;
        }
    }
}
