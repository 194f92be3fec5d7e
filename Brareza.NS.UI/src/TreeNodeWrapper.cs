namespace Brareza.NS.UI
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Xml;
  using Brareza.Diagnostics;
  using Brareza.Diagnostics.Utility;
  using Brareza.NS.ItemManagement;
  using Brareza.NS.Logging;

  /// <summary>
  /// This class is a TreeNodeWrapper that supports another items collection.
  /// </summary>
  [Guid("FFF7B72C-BC8D-46EC-BE47-C612AFE26EFE")]
  [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Wrapper")]
  public class TreeNodeWrapper : ItemManagement.TreeNode, IItemHierarchyEditable
  {
    /// <summary>
    /// Collection of inner item references.
    /// </summary>
    private readonly List<Guid> _innerItems = new List<Guid>(4);

    /// <summary>
    /// Cached HierarchyEditableProperties for this and all inner items.
    /// </summary>
    private Dictionary<Guid, ItemManagement.HierarchyEditablePropertyCollection> _heps;

    /// <summary>
    /// Cached combined HierarchyEditableProperties of this item and all inner items.
    /// </summary>
    private ItemManagement.HierarchyEditablePropertyCollection _hepsColl;

    /// <summary>
    /// Initalizes an instance of the TreeNodeWrapper class.
    /// </summary>
    public TreeNodeWrapper() { }
    /// <summary>
    /// Gets editable properties defined for all inner items in the collection.
    /// </summary>
    /// <remarks>
    /// Current implementation, reloads all inner items to collect their properties (unless items are cached).
    /// </remarks>
    /// <see cref="Brareza.NS.ItemManagement.IItemHierarchyEditable"/>
    public override Brareza.NS.ItemManagement.HierarchyEditablePropertyCollection HierarchyEditableProperties
    {
      get
      {
        if (Is(ItemManagement.Item.EInternalState.IsReadOnly) || Is(ItemManagement.Item.EInternalState.IsDeleted) || Is(ItemManagement.Item.EInternalState.IsInTransaction) || Is(ItemManagement.Item.EInternalState.IsNew))
        {
          return null;
        }
        else
        {
          if (_hepsColl == null)
          {
            //Get own hep
            _hepsColl = base.HierarchyEditableProperties;
            //Get hep for all inner items
            _heps = new System.Collections.Generic.Dictionary<Guid, Brareza.NS.ItemManagement.HierarchyEditablePropertyCollection>(4);
            Brareza.NS.ItemManagement.IItemHierarchyEditable hep;
            foreach (Guid id in _innerItems)
            {
              hep = (Brareza.NS.ItemManagement.Item.GetItem(id) as Brareza.NS.ItemManagement.IItemHierarchyEditable);
              if (hep != null)
              {
                _heps.Add(id, hep.HierarchyEditableProperties);
              }
            }
            _hepsColl.AddRange(_heps.Values.SelectMany(h => h));
          }
          return _hepsColl;
        }
      }
    }

    /// <summary>
    /// Gets the GUIDs of the dependent items.
    /// </summary>
    /// <returns></returns>
    public override Brareza.Common.GuidCollection GetDependentItems()
    {
      Brareza.Common.GuidCollection result = base.GetDependentItems();
      result.AddRange(_innerItems);
      return result;
    }

    /// <summary>
    /// Take action after the xml node has been loaded.
    /// </summary>
    /// <param name="xmlNode"></param>
    protected override void OnFromXml(XmlNode xmlNode)
    {
      base.OnFromXml(xmlNode);

      XmlNodeList itemNodes = xmlNode.SelectNodes("Items/Guid");
      if (itemNodes != null)
      {
        _innerItems.Clear();
        _hepsColl = null;
        _heps = null;
        foreach (XmlNode itemNode in itemNodes)
        {
          //verify that the node is a valid guid.
          Guid itemGuid = GuidOps.Str2Guid(itemNode.InnerText);
          if (itemGuid != Guid.Empty)
          {
            _innerItems.Add(itemGuid);
          }
          else
          {
            EventLog.ReportWarning("Incorrect Item Guid[" + itemNode.InnerText + "] was provided for TreeNode[" + Guid + "].");
          }
        }//foreach
      }
    }

    /// <summary>
    /// Saves this item and writes the cached editable properties back to each inner item.
    /// </summary>
    public override void Save()
    {
      base.Save();

      if (_heps != null)
      {
        Brareza.NS.ItemManagement.IItemHierarchyEditable innerItem;
        Brareza.NS.ItemManagement.HierarchyEditablePropertyCollection props;
        foreach (var entry in _heps)
        {
          //Flags are set to refreshget not to get item from the cache, because we want to span the transaction
          innerItem = (Brareza.NS.ItemManagement.Item.GetItem(entry.Key, ItemManagement.ItemLoadFlags.Refresh | ItemManagement.ItemLoadFlags.RefreshDependencies | ItemManagement.ItemLoadFlags.ReplaceSourceProperties) as Brareza.NS.ItemManagement.IItemHierarchyEditable);
          if (innerItem != null)
          {
            props = innerItem.HierarchyEditableProperties;
            props.Clear();
            props.AddRange(entry.Value);
            (innerItem as Brareza.NS.ItemManagement.IItem).Save();
          }
        }//foreach

      }//if
    }

    /// <summary>
    /// Updates the contents of the item without replacing all the data.
    /// </summary>
    /// <param name="updateTypeElement">Xml update request.</param>
    /// <exception cref="BrireRenInvalidXmlSchemaException">Error when an element other than add, remove or clear is found under Items.</exception>
    protected override void OnUpdateItem(System.Xml.XmlElement updateTypeElement)
    {
      base.OnUpdateItem(updateTypeElement);

      //Is this update beginning with Items?
      if (updateTypeElement.Name.Equals("Items", StringComparison.InvariantCultureIgnoreCase))
      {
        Guid itemGuid;
        _hepsColl = null;
        _heps = null;
        foreach (XmlNode node in updateTypeElement.ChildNodes)
        {
          XmlElement itemElement = node as XmlElement;
          if (itemElement == null) continue;

          itemGuid = GuidOps.Str2Guid(itemElement.InnerText);
          switch (itemElement.Name)
          {
            case "add":
              _innerItems.Add(itemGuid);
              break;
            case "remove":
              _innerItems.Remove(itemGuid);
              break;
            case "clear":
              _innerItems.Clear();
              break;
            default:
              string message = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                "Failed to perform update for [{0}]. Invalid element '{1}' found under the <itemUpdate> tag", Guid,
                itemElement.Name);
              throw new Brareza.NS.Exceptions.BrireRenInvalidXmlSchemaException(message);
          }//switch
        }//foreach
      }
    }

    /// <summary>
    /// Writes this object out to an xml document fragment.
    /// </summary>
    /// <param name="xmlTextWriter">The writer to write to.</param>
    protected override void OnToXml(XmlTextWriter xmlTextWriter)
    {
      base.OnToXml(xmlTextWriter);

      xmlTextWriter.WriteStartElement("Items");
      foreach (Guid id in _innerItems)
      {
        xmlTextWriter.WriteElementString("Guid", id.ToString());
      }
      xmlTextWriter.WriteEndElement();
    }
  }
}
