/*
 * Base for job tree nodes, each with a Guid, an optional parent container and XML round-tripping.
 * ToXml writes a node element with guid, designerType (class name plus adjusted assembly name) and
 * execType attributes, then lets subclasses add content through OnToXml. The static Load reads a
 * type name from a chosen attribute, checks that the type implements IBaseJobNode, creates it and
 * calls FromXml, which reads the guid and then OnFromXml. FindNode and GetAllNodes cover just this
 * node, so containers can override them to take in their children.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Text;
using Brareza.Diagnostics.Utility;
using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Reflection;

namespace Brareza.TaskManagement.Common.Jobs
{
    /// <summary>
    /// Summary description for BaseJobNode.
    /// </summary>
    [Guid( "8dd8d08e-6234-4755-8ac3-c5576c0ba9cb" )]
    public abstract class BaseJobNode : IBaseJobNode
    {
        protected IBaseJobNodeContainer m_parent;

        protected string m_loadTypeAttribute = "designerType";

        /// <summary>
        /// Each new instance gets a fresh random Guid until FromXml or the setter replaces it.
        /// </summary>
        protected JobNodeGuid m_jobNodeGuid = new JobNodeGuid( Guid.NewGuid() );
		public abstract string ExecHandlerNodeType
		{
			get;
		}

        public abstract void AddDisplayNodes( JobDisplayNode node );

        /// <summary>
        /// you should only change the guid if the current one is empty or the current
        /// one is corrupted ( uninitialized and you got an empty one)
        /// If you change the guid, you could break data relationships
        /// </summary>
        public virtual JobNodeGuid JobNodeGuid
        {
            get { return m_jobNodeGuid; }
            set { m_jobNodeGuid = value; }
        }

        public IBaseJobNodeContainer Parent
        {
            set { m_parent = value; }
            get { return m_parent; }
        }

        public BaseJobRoot Root
        {
            get
            {
                // Climbs Parent links to the top; the cast throws InvalidCastException if the
                // topmost node is not a BaseJobRoot, so a node with no parent must itself be one.
                IBaseJobNode p = this;
                while( p.Parent != null )
                {
                    p = p.Parent;
                }
                return (BaseJobRoot)p;
            }
        }

        public virtual string LoadTypeAttribute
        {
            get
            {
                return m_loadTypeAttribute;
            }
            set
            {
                m_loadTypeAttribute = value;
            }
        }      

        #region Load And Save  

        public BaseJobNode ()
        {
        }

        public void ToXml( System.Xml.XmlTextWriter wr )
        {
            wr.WriteStartElement( "node" );
            wr.WriteAttributeString( "guid", JobNodeGuid.ToString() );
            // The class name always goes under designerType and the exec handler type under
            // execType, so Load can be pointed at either attribute to pick which type to create.
            wr.WriteAttributeString( "designerType", 
                                     string.Format( "{0}, {1}", GetType().FullName, GetAdjustedAssemblyName() ) );
			wr.WriteAttributeString("execType", this.ExecHandlerNodeType);
            // Subclass content is written after the attributes, since an XmlWriter cannot add
            // attributes once child content has started.
            OnToXml( wr );
            wr.WriteEndElement();
        }

        protected virtual string GetAdjustedAssemblyName()
        {
            return TextParsing.AdjustAssemblyNameToMajorVersion( GetType().Assembly );
        }

        public string ToXml()
        {
            return StringBuilderCache.ToXml( ToXml );
        }

        protected virtual void OnToXml( System.Xml.XmlTextWriter wr )
        {
        }

        public void FromXml( System.Xml.XmlReader r )
        {
            XmlTextReaderHelper.MoveToExpectedNode(r, "node" );
            // The guid is read before OnFromXml, so subclasses get the reader still on the node
            // element.
            m_jobNodeGuid = new JobNodeGuid( r.GetAttribute( "guid" ) );
            OnFromXml(r);
        }

        protected virtual void OnFromXml( System.Xml.XmlReader r )
        {
        }

		public static IBaseJobNode Load( System.Xml.XmlReader r )
		{
            return BaseJobNode.Load( r, "designerType" );
		}

        public static IBaseJobNode Load( string nodeXml )
        {
            return StringBuilderCache.FromXml( nodeXml, Load );
        }

		public static IBaseJobNode Load( System.Xml.XmlReader r, string typeAttributeName )
        {
            XmlTextReaderHelper.MoveToExpectedNode(r, "node" );
            
            string nodeType = r.GetAttribute( typeAttributeName );
            // Type.GetType with false returns null instead of throwing for an unknown name, and a
            // missing or empty attribute skips the lookup, so all three cases end in the
            // XmlException below.
            Type nodeClass = string.IsNullOrEmpty( nodeType ) ? null : Type.GetType( nodeType, false );
            if ( nodeClass == null || !typeof( IBaseJobNode ).IsAssignableFrom( nodeClass ) )
            {
                throw new XmlException( string.Format( "The type '{0}' is not a job node type.", nodeType ) );
            }
            // Creation runs only after the type is shown to implement IBaseJobNode, and the node
            // then records which attribute chose its type.
            IBaseJobNode node = (IBaseJobNode)ObjectCreator.Create( nodeType );
            node.LoadTypeAttribute = typeAttributeName;

            node.FromXml( r );

			return node;
        }

        #endregion

        public virtual IBaseJobNode FindNode( JobNodeGuid nodeID )
        {
            // A leaf matches only itself; containers can override this to search their children.
            if ( nodeID == this.JobNodeGuid )
            {
                return this;
            }
            return null;
        }

        public virtual void GetAllNodes( List< IBaseJobNode > nodeList )
        {
            // The caller owns the list; this appends itself without checking for duplicates.
            nodeList.Add( this );
        }

        public virtual string EditUrl
        {
            get { return String.Empty; }
        }

        public virtual string EditWindowXml
        {
            get { return String.Empty; }
        }
    }
}
