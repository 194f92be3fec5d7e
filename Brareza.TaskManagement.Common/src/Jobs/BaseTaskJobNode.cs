using System;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Xml;

using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;

namespace Brareza.TaskManagement.Common.Jobs
{
    /// <summary>
    /// Summary description for BaseTaskJobNode.
    /// </summary>
    public abstract class BaseTaskJobNode : BaseJobNode, IBaseTaskJobNode
    {

        protected TaskVersionGuid m_taskVersionGuid = new TaskVersionGuid();
		/// <summary>
		/// you should only change the guid if the current one is empty or the current
		/// one is corrupted ( uninitialized and you got an empty one)
		/// If you change the guid, you could break data relationships
		/// </summary>
        public virtual TaskVersionGuid TaskVersionGuid
        {
            get { return m_taskVersionGuid; }
            set { m_taskVersionGuid = value; }
        }

        public virtual bool UseAvailableOutput
        {
            get { return true; }
        }

        public BaseTaskJobNode()
        {
        }

        protected override void OnToXml( System.Xml.XmlTextWriter wr )
        {
            base.OnToXml( wr );

            wr.WriteStartElement( "execute" );
            // A version guid that is not set is written through SafeGuid, so the attribute is
            // always a guid string.
            wr.WriteAttributeString( "taskVersionGuid", this.GetVersionGuid4Serialization().ToString() );
            wr.WriteEndElement();
        }

        protected internal virtual Guid GetVersionGuid4Serialization()
        {
			return this.TaskVersionGuid.SafeGuid();
        }

        protected override void OnFromXml( System.Xml.XmlReader r )
        {
            base.OnFromXml( r );

            // The execute element follows the node element, so the base read must have run first,
            // matching the order of OnToXml.
            XmlTextReaderHelper.MoveToExpectedNode( r, "execute" );

			m_taskVersionGuid = new TaskVersionGuid( r.GetAttribute( "taskVersionGuid" ) );
        }
    }
}
