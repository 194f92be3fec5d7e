using System;
using System.Xml;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
    /// <summary>
    /// Links a data-class column to a resource of the given resource type.
    /// </summary>
    [Serializable]
    public class DataClassResourceForeignKey : DataClassForeignKey
    {
	    private Guid m_resourceType = Guid.Empty;
	    private ItemPresentationData m_presentationData = new ItemPresentationData();

	    public Guid ResourceType
	    {
		    set { m_resourceType = value; }
		    get { return m_resourceType; }
	    }

	    protected override void OnToXml( XmlTextWriter xmlBuilder )
	    {
		    base.OnToXml( xmlBuilder );

		    m_presentationData.OnToXml( xmlBuilder );

		    xmlBuilder.WriteStartElement( "ForeignKey" );

		    xmlBuilder.WriteStartElement( "ForeignObject" );
		    if( m_resourceType != Guid.Empty )
			    xmlBuilder.WriteAttributeString( "resourceTypeGuid", m_resourceType.ToString() );
		    xmlBuilder.WriteEndElement();

		    xmlBuilder.WriteStartElement( "KeyObject" );
		    xmlBuilder.WriteAttributeString( "dataClassGuid", m_dataClassGuid.ToString() );
		    xmlBuilder.WriteAttributeString( "columnName", m_columnName );
		    xmlBuilder.WriteEndElement();

		    xmlBuilder.WriteEndElement();
	    }

	    protected override void OnFromXml( XmlNode itemNode )
	    {
		    base.OnFromXml( itemNode );

		    if( itemNode.SelectSingleNode( "ForeignKey" ) == null )
			    return;

		    XmlNode tempNode = itemNode.SelectSingleNode( "ForeignKey/ForeignObject" );
		    XmlNode tempAtt;
		    if( tempNode != null )
		    {
			    tempAtt = tempNode.Attributes.GetNamedItem( "resourceTypeGuid" );
			    if( tempAtt != null )
				    m_resourceType = new Guid( tempAtt.Value );
		    }

		    tempNode = itemNode.SelectSingleNode( "ForeignKey/KeyObject" );
		    if( tempNode != null )
		    {
			    tempAtt = tempNode.Attributes.GetNamedItem( "dataClassGuid" );
			    if( tempAtt != null )
				    m_dataClassGuid = new Guid( tempAtt.Value );

			    tempAtt = tempNode.Attributes.GetNamedItem( "columnName" );
			    if( tempAtt != null )
				    m_columnName = tempAtt.Value;
		    }

		    m_presentationData.OnFromXml( itemNode );
	    }

	    protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
	    {
		    return m_presentationData.GetTreeNodeImage( treeNodeImage, "/Brareza/Icons/attribute_gen.ico" );
	    }
    }
}
