using System;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.Diagnostics.Utility;


namespace Brareza.NS.ResourceManagement
{
    /// <summary>
    /// Message passed when resource data has changed.
    /// </summary>	
	[Guid("7446713E-9D72-4dac-88FC-76C47A9D3197")]
	public class ResourceDataChangedMessage : ResourceManagementMessage
	{
        /// <summary>
        /// The data class guid property
        /// </summary>
        protected Guid m_dataClassGuid = Guid.Empty;

        /// <summary>
        /// Default constructor.
        /// </summary>
		public ResourceDataChangedMessage() 
        {        
        }

        /// <summary>
        /// May be called to create a new resource data changed message.
        /// </summary>
        /// <param name="resourceGuid">The guid of the resource who's data has changed.</param>
        /// <param name="resourceTypeGuid">The resource type guid</param>
        /// <param name="dataClassGuid">The guid of the data class.</param>
        internal ResourceDataChangedMessage( Guid resourceGuid, Guid resourceTypeGuid, Guid dataClassGuid )
            : this()
        {
            ResourceGuid = resourceGuid;
            ResourceTypeGuid = resourceTypeGuid;
            m_dataClassGuid = dataClassGuid;			
        }

        /// <summary>
        /// Gets or sets the guid of the data class.
        /// </summary>
        public Guid DataClassGuid
        {
            get { return m_dataClassGuid; }
            set { m_dataClassGuid = value; }
        }

        /// <summary>
        /// Gets the source.
        /// </summary>
        public override string Source
        {
            // With no base source, the source becomes the resource type and data class guids in
            // lower-case brace form, joined with no separator.
            get
            {
                string source = base.Source;
                if( string.IsNullOrEmpty( source ) )
                {
                    // When both guids are empty the base value is returned unchanged, which may be
                    // null or empty.
                    if( ResourceTypeGuid != Guid.Empty || DataClassGuid != Guid.Empty )
                        source = ResourceTypeGuid.ToString( "B" ).ToLower() + DataClassGuid.ToString( "B" ).ToLower();
                }
                return source;
            }
        }
        

        /// <summary>
        /// Internal method used to write inherited message elements.
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnToXml(XmlTextWriter xmlBuilder) 
        {
            base.OnToXml(xmlBuilder);
            // Written as the default "D" format, 36 characters with hyphens and no braces.
            xmlBuilder.WriteElementString("dataClassGuid", m_dataClassGuid.ToString());
        }

        /// <summary>
        /// Internal method used to read inherited message elements.
        /// </summary>
        /// <param name="msgNode"></param>
        protected override void OnFromXml(XmlElement msgNode) 
        {
            base.OnFromXml(msgNode);
            // A missing dataClassGuid element passes null to the Guid constructor, so messages
            // read back must carry this element.
            m_dataClassGuid = new Guid(XmlHelper.GetChild(msgNode, "dataClassGuid", null));
        }

	}
}
