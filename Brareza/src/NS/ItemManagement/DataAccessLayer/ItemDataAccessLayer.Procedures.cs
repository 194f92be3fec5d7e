namespace Brareza.NS.ItemManagement.DataAccessLayer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The item stored procedures, implemented at run time by the data access layer generator.
    /// </summary>
    public abstract partial class ItemDataAccessLayer
    {
        public abstract List<string> spGetItemNamesInFolder(Guid FolderGuid, string Name, string Culture);

        public abstract Guid spGetItemReferenceChildGuid(Guid ParentItemGuid, string Hint);

        public abstract Guid spGetItemReferenceParentGuid(Guid ChildItemGuid, string Hint);

        public abstract List<ItemReferenceRow> spGetItemReferences(Guid ParentItemGuid, Guid ChildItemGuid, string Hint);

        public abstract List<ItemClassRow> spItemClassGet(Guid ItemGuid);

        public abstract ItemClassGuidRow spItemClassGuidGet(Guid ItemGuid);

        public abstract ParentFolderGuidRow spItemGetParentFolder(Guid ItemGuid);

        public abstract void spItemClassUserCreatableInsUpd(Guid FolderGuid, Guid ClassGuid, Guid ProductGuid, Guid PrivilegeClassGuid, bool Enabled, int ContextMenuTarget, string ContextMenuData, string NameRef, int Ordinal);

        public abstract void spItemClassUserCreatableDelete(Guid ProductGuid);

        public abstract void spItemContextHelpInsUpd(Guid ItemGuid, string PageId, bool ApplyToChildren);

        public abstract void spItemNSSourceInsUpd(Guid ItemGuid, Guid OriginNSGuid, string OriginNSName, string OriginNSUrl, Guid SourceNSGuid, string SourceNSName, string SourceNSUrl);

        public abstract List<Guid> spLoadItemAppliesTo(Guid ItemGuid);

        [Brareza.Database.DataAccessLayer.Attributes.CallingConventionByDelimitedList(int.MaxValue, Delimiter = ",")]
        public abstract void spSaveItemAppliesTo(Guid ItemGuid, List<Guid> ResourceGuids);

        public abstract void spDeleteItemAppliesTo(Guid ItemGuid);

        public abstract List<Guid> spLoadItemFilter(Guid ItemGuid);

        [Brareza.Database.DataAccessLayer.Attributes.CallingConventionByDelimitedList(int.MaxValue, Delimiter = ",")]
        public abstract void spSaveItemFilter(Guid ItemGuid, List<Guid> FilterGuids);

        [Brareza.Database.DataAccessLayer.Attributes.ProcedureName("spSaveItemFilter")]
        public abstract void spSaveItemFilterICollection(Guid ItemGuid, ICollection<Guid> FilterGuids);

        public abstract void spDeleteItemFilter(Guid ItemGuid);
    }
}
