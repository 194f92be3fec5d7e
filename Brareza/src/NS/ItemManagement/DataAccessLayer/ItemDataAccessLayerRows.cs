namespace Brareza.NS.ItemManagement.DataAccessLayer
{
    using System;
    using Brareza.Database.DataAccessLayer.Attributes;

    /// <summary>
    /// A row of the ItemReference table.
    /// </summary>
    public class ItemReferenceRow
    {
        [ColumnNumber(0)] public Guid ParentItemGuid;
        [ColumnNumber(1)] public Guid ChildItemGuid;
        [ColumnNumber(2)] public string Hint;
        [ColumnNumber(3)] public int ReferenceType;
    }

    /// <summary>
    /// The class an item is: its guid, type name and assembly.
    /// </summary>
    public class ItemClassRow
    {
        [ColumnNumber(0)] public Guid Guid;
        [ColumnNumber(1)] public string Type;
        [ColumnNumber(2)] public string Assembly;
    }

    public class ItemClassGuidRow
    {
        [ColumnNumber(0)] public Guid ClassGuid;
    }

    public class ParentFolderGuidRow
    {
        [ColumnNumber(0)] public Guid ParentFolderGuid;
    }
}
