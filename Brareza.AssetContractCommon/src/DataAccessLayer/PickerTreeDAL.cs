/*
 * Declares the row type and abstract query for a hierarchy tree: each HierarchyTreeNode field is
 * filled from the result column given by its ColumnNumber, and spAssetHierarchyTree returns such
 * rows for one resource type GUID.
 */
using System;
using System.Collections.Generic;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
    public class HierarchyTreeNode
    {
        [ColumnNumber(0)] public Guid Guid;
        [ColumnNumber(1)] public string Name;
        [ColumnNumber(2)] public int Level;
        [ColumnNumber(3)] public string Path;
        [ColumnNumber(4)] public string Image;
        [ColumnNumber(5)] public string Sort;
    }

    public abstract class PickerTreeDAL : DataAccessLayer<PickerTreeDAL>
    {
        public abstract List<HierarchyTreeNode> spAssetHierarchyTree(Guid ResourceTypeGuid, String AccessDeniedQuery);
    }
}
