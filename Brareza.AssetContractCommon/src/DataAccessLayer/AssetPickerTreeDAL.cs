/*
 * Declares typed data access for the asset picker tree. spAssetHierarchyTree takes a resource type
 * Guid and an access-denied query and returns its rows as AssetTreeNode objects.
 */
using System;
using System.Collections.Generic;
using Brareza.Common;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

using Brareza.AssetContractCommon;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
	public class AssetTreeNode
	{
		/// <summary>
		/// ColumnNumber maps each field to the result column at that position.
		/// </summary>
		[ColumnNumber (0)]
		public Guid Guid;
		
		[ColumnNumber (1)]
		public string Name;
		
		[ColumnNumber (2)]
		public int Level;
		
		[ColumnNumber (3)]
		public string Path;
		
		[ColumnNumber (4)]
		public string Image;
		[ColumnNumber (5)]
		public string Sort;

	}

	public abstract class AssetPickerTreeDAL : DataAccessLayer<AssetPickerTreeDAL>
	{
		public abstract List<AssetTreeNode> spAssetHierarchyTree(
			[ParamNumber (0)] Guid ResourceTypeGuid,
			[ParamNumber (1)] string AccessDeniedQuery);
	}
}
