/*
 * Carries a request to update one collection's membership as an NS message, with a flag that
 * forces the update. OnToXml writes CollectionGuid and ForceUpdate as child elements after the
 * base fields, and OnFromXml reads them back by the same names, so the two must change together.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.Messaging;

namespace Brareza.NS.StandardItems.Collection
{
  [ Serializable(), Guid("0308B60E-0363-44e8-A6E5-6000F940E967") ]
  public class CollectionUpdateUserRequestMessage : NSMessage, ICollectionUpdateMessage
  {
    private Guid m_guidCollection = Guid.Empty;
    private bool	m_forceUpdate = false;


    public CollectionUpdateUserRequestMessage()
    {
    } // CollectionUpdateUserRequestMessage



    public CollectionUpdateUserRequestMessage(bool forceUpdate) : base()
    {
      m_forceUpdate = forceUpdate;
    }


    public Guid CollectionGuid
    {
      get 
      { 
        return m_guidCollection;
      }
      set
      {
        m_guidCollection = value;
      }
    }

      public bool ForceUpdate
      {
        get 
        { 
          return m_forceUpdate;
        }
        set
        {
          m_forceUpdate = value;
        }
      }


    protected override void OnFromXml(System.Xml.XmlElement xmlElement)
    {
      base.OnFromXml (xmlElement);

      // CollectionGuid is required: if the element is missing, SelectSingleNode returns null and
      // reading InnerText throws.
      m_guidCollection	= new Guid(xmlElement.SelectSingleNode("CollectionGuid").InnerText);
      System.Xml.XmlNode  forceUpdateNode = xmlElement.SelectSingleNode("ForceUpdate");
      // ForceUpdate is optional; without it the field keeps its prior value, which is false unless
      // a constructor or the setter changed it.
      if (forceUpdateNode != null)
      {
        m_forceUpdate = bool.Parse(forceUpdateNode.InnerText);
      }
    } // OnFromXml


    protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
    {
      base.OnToXml (xmlBuilder);

      xmlBuilder.WriteElementString("CollectionGuid", m_guidCollection.ToString("B"));
      xmlBuilder.WriteElementString("ForceUpdate", m_forceUpdate.ToString());
    } // OnToXml
  } // class CollectionUpdateUserRequestMessage
} // Brareza.NS.StandardItems.Collection
