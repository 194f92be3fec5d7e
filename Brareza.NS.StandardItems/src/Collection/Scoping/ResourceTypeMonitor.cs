/*
 * Keeps a scope collection in step with each resource type. When a resource type is created,
 * OnResourceTypeCreate looks for a collection already found through the type's reference hint. If
 * one exists, it only makes sure the type holds a reference to it. Otherwise it builds a new
 * collection whose query selects items of that type, files it under the base type's collection or
 * the all-scope collection, and links it to the type. When a resource type is deleted,
 * OnResourceTypeDelete clears the item attributes of its collection and of every collection below
 * it, all inside one DatabaseContext.
 */
using System;

using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;

using Brareza.Resource;

using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
	[Serializable]
	[System.Runtime.InteropServices.Guid("689f0655-cef5-4e6a-8e3c-857d0c3fd742")]
	public class ResourceTypeMonitor : Brareza.NS.ItemManagement.Item, Brareza.NS.ResourceManagement.IResourceTypeEventHandlerItem
	{
        /// <summary>
        /// Hint used with spGetItemReferenceParentGuid to find an existing collection for a
        /// resource type; it differs from the hint below, which marks the resource type's own
        /// reference to its collection.
        /// </summary>
        private readonly string ScopeCollectionResourceTypeHint = "scopecollectionresourcetype";
        /// <summary>
        /// Hint on the RelatedChild reference a resource type holds to its collection; it is also
        /// used to find a base type's collection when choosing where to file a new one.
        /// </summary>
        private readonly string ResourceTypeScopeCollectionHint = "resourceTypeScopeCollection";

        public void OnResourceTypeCreate(IItem resourceTypeItem)
        {
            // Null input, or an item that is not a ResourceTypeItem, is ignored without logging.
            if (resourceTypeItem == null)
                return;

            ResourceTypeItem resourceType = resourceTypeItem as ResourceTypeItem;
            if (resourceType == null)
                return;

            // A resource type with this Guid gets no collection of its own; the same Guid as a
            // base type sends a new collection to the all-scope collection.
            Guid AssetResourceTypeGuid = new Guid("4E638FC6-0DE4-4ea1-AEB9-D5D1E14A124F");
            if (resourceType.Guid == AssetResourceTypeGuid)
                return;


            using (DatabaseContext.GetContext())
            {

                Guid resourceTypeScopeCollection = DataAccessLayer<ItemDataAccessLayer>.Instance.spGetItemReferenceParentGuid(resourceType.Guid, ScopeCollectionResourceTypeHint);

                if (resourceTypeScopeCollection != Guid.Empty)
                {
                    //  We already have a scope collection - ensure there's a link to it, then bail.
                    //
                    bool foundRef = false;
                    // A link counts only if it points at the found collection and its hint matches
                    // ignoring case and surrounding spaces; any other link leads to a new
                    // reference being added.
                    foreach (ItemReference r1 in resourceType.References)
                    {
                        if (r1.ChildItemGuid == resourceTypeScopeCollection && r1.Hint.ToLower().Trim() == ResourceTypeScopeCollectionHint.ToLower().Trim())
                        {
                            foundRef = true;
                            break;
                        }
                    }

                    if (foundRef == false)
                    {
                        ItemReference r = new ItemReference(resourceTypeScopeCollection, ResourceTypeScopeCollectionHint, ItemReferenceType.RelatedChild);
                        resourceType.References.Add(r);

                        // Saved only when the item already exists; otherwise the added reference
                        // stays on the in-memory item.
                        if (resourceType.IsCreated)
                            resourceType.Save();
                    }
                    return;
                }


                //  Create a new Resource Type Scope Collection here.
                //
                Guid parentScopeCollectionGuid = Guid.Empty;
                // A type based on the Guid above, or with no base, goes under
                // ScopeHelper.AllScopeCollectionGuid; any other type goes under its base type's
                // collection. If that base type has no collection yet, the lookup gives Guid.Empty
                // and the else branch logs an error without creating anything.
                if (resourceType.BaseResourceTypeGuid == AssetResourceTypeGuid ||
                    resourceType.BaseResourceTypeGuid == Guid.Empty)
                {
                    parentScopeCollectionGuid = ScopeHelper.AllScopeCollectionGuid;
                }
                else
                {
                    parentScopeCollectionGuid = DataAccessLayer<ItemDataAccessLayer>.Instance.spGetItemReferenceChildGuid(resourceType.BaseResourceTypeGuid, ResourceTypeScopeCollectionHint);
                }

                if (parentScopeCollectionGuid != Guid.Empty)
                {
                    object[] createArgs = new object[] { ScopeHelper.AllScopeSetGuid };
                    // The Guid is derived from the resource type's Guid in braces format, so
                    // creating the collection for the same type again yields the same collection
                    // Guid.
                    ResourceTypeSystemScopeCollection rtcol = Item.CreateInstance(typeof(ResourceTypeSystemScopeCollection).GUID, createArgs, GenerateReproducibleItemGuid(resourceTypeItem.Guid.ToString("B")))
                        as ResourceTypeSystemScopeCollection;
                    if (rtcol == null)
                        return;

                    rtcol.Name = resourceTypeItem.Name;
                    rtcol.Description = " ";
                    // The collection includes each distinct item recorded in ItemResourceType with
                    // exactly this resource type Guid.
                    rtcol.InclusionQuery = string.Format("SELECT DISTINCT Guid FROM ItemResourceType WHERE ResourceTypeGuid = '{0}'", resourceType.Guid.ToString());
                    rtcol.AllowDuplicates = false;
                    rtcol.ResourceTypeGuid = resourceType.Guid;

                    // The collection is created under the resource type's product before it is
                    // moved into the chosen folder, given security and referenced.
                    rtcol.Create(resourceTypeItem.ProductGuid);
                    rtcol.MoveToFolder(parentScopeCollectionGuid);

                    // Security is copied only when the resource type carries a
                    // ScopeCollectionSecurityNode.
                    if (resourceType.ScopeCollectionSecurityNode != null)
                        ItemHelper.ImportItemSecurity(rtcol, resourceType.ScopeCollectionSecurityNode);


                    ItemReference r = new ItemReference(rtcol.Guid, ResourceTypeScopeCollectionHint, ItemReferenceType.RelatedChild);
                    resourceType.References.Add(r);

                    if (resourceType.IsCreated)
                        resourceType.Save();
                }
                else
                {
                    EventLog.ReportError(string.Format("Failed to locate the base resource types scope collection. Resource Type '{0}' with Base Resource Type '{1:B}'.", resourceType.Guid.ToString("B"), resourceType.BaseResourceTypeGuid));
                }
            }
        }
        /// <summary>
        /// Prefixes the seed with a fixed string and builds the Guid from its MD5 result, so equal
        /// seeds always give equal Guids.
        /// </summary>
        private Guid GenerateReproducibleItemGuid(string seed)
        {
            return new Guid(Brareza.Common.Utils.GetMd5("DQ" + seed));
        }

        public void OnResourceTypeDelete(IItem resourceTypeItem)
        {
            if (resourceTypeItem == null)
                return;

            ResourceTypeItem resourceType = resourceTypeItem as ResourceTypeItem;
            if (resourceType == null)
                return;


            //  Clear the attributes of the Scope Collection here...
            //
            using (DatabaseContext.GetContext())
            {
                // Deletion keeps the collection and only clears attributes on it and its
                // descendants.
                Guid resourceTypeScopeCollection = DataAccessLayer<ItemDataAccessLayer>.Instance.spGetItemReferenceParentGuid(resourceType.Guid, ScopeCollectionResourceTypeHint);
                if (resourceTypeScopeCollection != Guid.Empty)
                    RecursivelyRemoveItemAttributes(resourceTypeScopeCollection);
            }
        }
        /// <summary>
        /// Loads each collection writable, sets its ItemAttributes to None, saves it, then recurses
        /// into every key of its Children, so a parent is saved before its children.
        /// </summary>
        private void RecursivelyRemoveItemAttributes(Guid iScopeCollectionGuid)
        {
            IScopeCollection asc = Item.GetItem<IScopeCollection>(iScopeCollectionGuid, ItemLoadFlags.Writeable);

            asc.ItemAttributes = ItemAttributes.None;   //  Clear
            asc.Save();

            foreach (Guid childCollectionGuid in asc.Children.Keys)
                RecursivelyRemoveItemAttributes(childCollectionGuid);
        }
    }
}
