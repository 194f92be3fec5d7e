using System.Web;
using Brareza.DotNetLib;
using Brareza.NS.ContextManagement;
using ComponentArt.Web.UI;
using Brareza.TaskManagement.Common;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common.Data;

namespace Brareza.TaskManagement.UI.ParamControls
{
    /// <summary>
    /// Describes an output property of a task within a job.
    /// </summary>
    public class TaskOutputDisplay
    {
        
        #region Fields

        protected string m_propertyName;
        protected string m_taskName;
        #endregion

        #region Properties
        protected TaskPropertyInfo m_property;

        protected Brareza.TaskManagement.Common.Jobs.IBaseJobNode m_jobNode;

        #endregion

        #region Accessors
        public Brareza.TaskManagement.Common.Jobs.IBaseJobNode JobNode
        {
            get
            {
                return m_jobNode;
            }
            set
            {
                m_jobNode = value;
            }
        }

        public string TaskName
        {
            get
            {
                return m_taskName;
            }
            set
            {
                m_taskName = value;
            }
        }
        public TaskPropertyInfo Property
        {
            get
            {
                return m_property;
            }
            set
            {
                m_property = value;
            }
        }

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

        #endregion

        #region Constructors
        /// <summary>
        /// The values are stored as given without checks. ToString needs both node and prop to be
        /// non-null.
        /// </summary>
        public TaskOutputDisplay( Brareza.TaskManagement.Common.Jobs.IBaseJobNode node, string taskName, TaskPropertyInfo prop, string propName )
        {
            m_jobNode = node;
            m_taskName = taskName;
            m_property = prop;
            m_propertyName = propName;
        }
        #endregion

        #region ToString
        /// <summary>
        /// Creates the text that the datagrid uses as the key for the value of this output parameter:
        /// the guid of the job node the property belongs to, followed by a period, and then
        /// the property name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This key has the form "<JobNodeGuid>.<property name>" and uses Property.Name, not
            // PropertyName. Both the node and the property must be set first, or this throws
            // NullReferenceException.
            return string.Format( "{0}.{1}", m_jobNode.JobNodeGuid, m_property.Name );
        }
        #endregion
    }
}
