/*
 * Reads and rewrites the percentage ownership of an asset or software purchase. Ownership is held
 * as rows of owner guid and percentage in a data class picked by the item's resource type and
 * ownership kind, and is mirrored by resource associations to each owner. Initialise picks the
 * data class and, through configure, reads its presentation XML for a map from permitted owner
 * resource types to association types and for the column holding the owner. SetOwnership removes
 * the associations for the existing rows, rewrites the rows, then adds associations for the new
 * rows, in that order. CommonSetOwnershipCode splits 100 percent evenly among owners, and
 * SetOwnersRecursive applies it across linked fixed assets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using Brareza.AssetContractCommon.Exceptions;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.Resource;

using Brareza.Common;


namespace Brareza.AssetContractCommon.Utilities
{
  public class PercentageOwnershipHelpers
  {
    /// <summary>
    /// Selects which data class holds the rows: user/department ownership or cost center ownership.
    /// </summary>
    public enum OwnershipTypes
    {
      User_Department, // Default
      CostCenter,
    }

    #region Public Functions

    #region Remove Ownership
    /// <summary>
    /// Removes the association to each owner listed in a row not already marked Deleted, then
    /// deletes every row. Rows are deleted from the last index down so the indexes stay valid as
    /// newly added rows drop out of the collection. The item is not saved here.
    /// </summary>
    public static void RemoveAllOwnership(ResourceItem rItem, OwnershipTypes oTypes)
    {
      Hashtable typesAndAssociationsMap;
      GuidCollectionUnique permissableAssociations;
      string childAssociationGuidColumnName;
      Guid itemReference;
      DataClassForeignKey foreignKey;

      typesAndAssociationsMap = Initialise(rItem, oTypes, out permissableAssociations, out childAssociationGuidColumnName, out itemReference, out foreignKey);
      DataTable dataTable = GetOwnership(rItem, oTypes);
      RemoveExistingOwnershipResourceAssociation(rItem, dataTable, typesAndAssociationsMap, childAssociationGuidColumnName);

      // Remove the whole data class
      for (int i = dataTable.Rows.Count; i > 0; i--)
      {
        dataTable.Rows[i - 1].Delete();
      }
    }
    #endregion

    #region Set Ownership

    /// <summary>
    /// Gives a single owner 100 percent.
    /// </summary>
    public static void SetOwnership(ResourceItem rItem, Guid OwnerGuid, OwnershipTypes oTypes)
    {
      Dictionary<Guid, Decimal> ownershipPercentages = new Dictionary<Guid, Decimal>();
      ownershipPercentages.Add(OwnerGuid, 100);
      SetOwnership(rItem, ownershipPercentages, oTypes);
    }

    /// <summary>
    /// Order matters. Old associations are removed while the old rows can still be read.
    /// AddDataClassInfo then deletes those rows and adds the new ones. AddResourceAssociationInfo
    /// only uses rows that are Added or Unchanged, so the deleted old rows are not associated
    /// again. Nothing is saved here.
    /// </summary>
    public static void SetOwnership(ResourceItem rItem, Dictionary<Guid, Decimal> ownershipPercentages, OwnershipTypes oTypes)
    {
      Hashtable typesAndAssociationsMap;
      GuidCollectionUnique permissableAssociations;
      string childAssociationGuidColumnName;
      Guid itemReference;
      DataClassForeignKey foreignKey;

      typesAndAssociationsMap = Initialise(rItem, oTypes, out permissableAssociations, out childAssociationGuidColumnName, out itemReference, out foreignKey);
      DataTable dataTable = GetOwnership(rItem, oTypes);

      RemoveExistingOwnershipResourceAssociation(rItem, dataTable, typesAndAssociationsMap, childAssociationGuidColumnName);
      AddDataClassInfo(rItem, ownershipPercentages, dataTable);
      AddResourceAssociationInfo(rItem, dataTable, typesAndAssociationsMap, childAssociationGuidColumnName);
    }

    /// <summary>
    /// Resolves the data class for the item and ownership kind, loads it as an editable data class
    /// and passes it to configure; the out values and the returned map are configure's.
    /// </summary>
    public static Hashtable Initialise(ResourceItem rItem, OwnershipTypes oTypes, out GuidCollectionUnique permissableAssociations, out string childAssociationGuidColumnName,
    out Guid itemReference, out DataClassForeignKey foreignKey)
    {
      Guid dataClassGuid = PercentageOwnershipHelpers.GetDCDependingOnRTandOT(rItem, oTypes);
      EditableResourceDataClass rDataClass = Item.GetItem(dataClassGuid, ItemLoadFlags.Default) as EditableResourceDataClass;

      return configure(rDataClass, out permissableAssociations, out childAssociationGuidColumnName,
        out itemReference, out foreignKey);
    }

    /// <summary>
    /// Asset types are tested before software purchase types, so a type reported under both
    /// resolves to the asset data classes. Any other resource type throws InvalidResourceItem
    /// naming the two accepted base types.
    /// </summary>
    public static Guid GetDCDependingOnRTandOT(ResourceItem rItem, OwnershipTypes oTypes)
    {
      Guid dataClassGuid;
      if (ResourceModelHelpers.IsBaseOf(AssetConstants.constAssetTypeGuid, rItem.ResourceTypeGuid))
      {
        if (OwnershipTypes.User_Department == oTypes)
          dataClassGuid = GeneralConstants.constOwnershipDataClassGuid;
        else if (OwnershipTypes.CostCenter == oTypes)
          dataClassGuid = GeneralConstants.constCostCenterOwnershipDataClassGuid;
        else
          throw new BrireRenException("Ownership type passed in is invalid");
      }
      else if (ResourceModelHelpers.IsBaseOf(ContractConstants.constSoftwarePurchaseTypeGuid, rItem.ResourceTypeGuid))
      {
        if (OwnershipTypes.User_Department == oTypes)
          dataClassGuid = ContractConstants.constSoftwarePurchaseOwnershipDetails;
        else if (OwnershipTypes.CostCenter == oTypes)
          dataClassGuid = ContractConstants.constSoftwarePurchaseCostCenterOwnership;
       else
          throw new BrireRenException("Ownership type passed in is invalid");
      }
      else
        throw new InvalidResourceItem(new GuidCollectionUnique() { AssetConstants.constAssetTypeGuid, ContractConstants.constSoftwarePurchaseTypeGuid });

      return dataClassGuid;
    }

    /// <summary>
    /// Reads each Association/resourceAssociationType node of the edit control presentation XML. It
    /// maps that association type's child resource type, and every subtype of it, to the
    /// association type guid. When two association types allow the same resource type, the one
    /// listed first keeps it. Association/itemReference names a foreign key item whose ColumnName
    /// is the row column holding the owner guid.
    /// </summary>
    public static Hashtable configure(EditableResourceDataClass rDataClass, out GuidCollectionUnique permissableAssociations,
      out string childAssociationGuidColumnName, out Guid itemReference, out DataClassForeignKey foreignKey)
    {
      Hashtable typesAndAssociationsMap = new Hashtable();
      permissableAssociations = new GuidCollectionUnique();

      XmlNode node = rDataClass.DataClassPresentation.EditControlClassPresentation;

      // Get all the possible permissable associations
      foreach (XmlNode associationNode in node.SelectNodes("Association/resourceAssociationType"))
      {
        ResourceAssociationType associationType = (ResourceAssociationType)Item.GetItem(new Guid(associationNode.InnerText), ItemLoadFlags.Default);
        permissableAssociations.Add(associationType.Guid);

        GuidCollectionUnique guidsOfResourceTypesPermittedToBeAssociated = new GuidCollectionUnique();
        // Get all the derived types of all the child resource types
        foreach (Guid resourceTypeGuid in AssetResourceHelper.GetResourceSubTypes(associationType.ChildResourceType))
        {
          guidsOfResourceTypesPermittedToBeAssociated.Add(resourceTypeGuid);
        }
        // Now add the child resource type itself
        guidsOfResourceTypesPermittedToBeAssociated.Add(associationType.ChildResourceType);

        foreach (Guid resourceTypeGuid in guidsOfResourceTypesPermittedToBeAssociated)
        {
          if (!typesAndAssociationsMap.ContainsKey(resourceTypeGuid))
          {
            typesAndAssociationsMap.Add(resourceTypeGuid, associationType.Guid);
          }
        }
      }

      // SelectSingleNode returns null when the node is absent, and reading InnerText then throws.
      itemReference = new Guid(node.SelectSingleNode("Association/itemReference").InnerText);
      foreignKey = (DataClassForeignKey)Item.GetItem(itemReference, ItemLoadFlags.Default);

      childAssociationGuidColumnName = foreignKey.ColumnName;

      return typesAndAssociationsMap;
    }

    /// <summary>
    /// For each row not marked Deleted, loads the item whose guid is in the owner column and
    /// removes the association whose type is mapped from that item's resource type. The rows
    /// themselves stay in place.
    /// </summary>
    public static void RemoveExistingOwnershipResourceAssociation(ResourceItem rItem, DataTable dataTable, Hashtable typesAndAssociationsMap,
      string childAssociationGuidColumnName)
    {
      foreach (DataRow dr in dataTable.Rows)
      {
        if (dr.RowState == DataRowState.Deleted)
          continue;
        // The cell is turned into text and parsed as a Guid, so a DBNull owner cell gives an empty
        // string and the parse throws.
        ResourceItem childItem = (ResourceItem)Item.GetItem(new Guid(dr[childAssociationGuidColumnName].ToString()), ItemLoadFlags.Default);

        if (childItem != null)
        {
          // We will have to do the -association removal before the data class row deletion as childItem can not be loaded after that.
          GeneralHelpers.RemoveAssociationsVolatile(rItem, new GuidCollection(childItem.Guid), (Guid)typesAndAssociationsMap[childItem.ResourceTypeGuid], true);
        }
      }
    }

    /// <summary>
    /// Deletes every existing row, then adds one row per dictionary entry. Owner is set to the key
    /// and Ownership Percentage to the value, and _ResourceGuid is set to the item's guid when that
    /// column exists.
    /// </summary>
    public static void AddDataClassInfo(ResourceItem rItem, Dictionary<Guid, Decimal> ownershipPercentage, DataTable dataTable)
    {
      // Remove the whole data class
      for (int i = dataTable.Rows.Count; i > 0; i--)
      {
        dataTable.Rows[i - 1].Delete();
      }

      // Create a new datarow
      DataRow dataRow = InitialiseNewDataTableRow(dataTable);

      // Process each tuple of olwner guid and percentage that has been passed in...
      foreach (Guid ownerGuid in ownershipPercentage.Keys)
      {
        if (rItem != null && dataTable.Columns["_ResourceGuid"] != null)
          dataRow["_ResourceGuid"] = rItem.Guid;
        dataRow["Owner"] = ownerGuid;
        Decimal percentage = 0;
        if (ownershipPercentage.TryGetValue(ownerGuid, out percentage))
          dataRow["Ownership Percentage"] = percentage;
        else
          throw (new ArgumentException("Incorrect percentage value"));
        dataTable.Rows.Add(dataRow);
        // A fresh row is prepared after each add, so one row that was never added is always left
        // over after the loop.
        dataRow = InitialiseNewDataTableRow(dataTable);
      }
      // Rows.Count also counts rows marked Deleted, so it is 0 only when every removed row was
      // newly added and the dictionary was empty. In that case the leftover blank row is added.
      if (dataTable.Rows.Count == 0 && dataTable.Columns["_ResourceGuid"] == null) //If a given data class doesn't contain ResourceGuid column then we cannot save the changes to
        dataTable.Rows.Add(dataRow);                                               //the db unless we initialize the row (application store does this in this iteration) 
    }

    /// <summary>
    /// Starts a row with Owner and Ownership Percentage both DBNull, so the table must have both
    /// columns.
    /// </summary>
    public static DataRow InitialiseNewDataTableRow(DataTable dataTable)
    {
      DataRow dataRow = dataTable.NewRow();
      //This will work for both expanded and non-expanded scenarios
      dataRow["Owner"] = System.DBNull.Value;
      dataRow["Ownership Percentage"] = System.DBNull.Value;
      return dataRow;
    }

    /// <summary>
    /// For each Added or Unchanged row with a non-null owner cell, adds an association from the
    /// item to that owner. The association type comes from the owner's resource type through the
    /// map. An owner whose type is missing from the map throws InvalidAssociationException listing
    /// the mapped association types.
    /// </summary>
    public static void AddResourceAssociationInfo(ResourceItem rItem, DataTable dataTable, Hashtable typesAndAssociationsMap, string childAssociationGuidColumnName)
    {
      foreach (DataRow dr in dataTable.Rows)
      {
        if (dr.RowState == DataRowState.Added || dr.RowState == DataRowState.Unchanged)
        {

          // the null check has been added for deserialisation scenario. This occurs when onother EAP is written over the ownership data class e.g. warehouously
          // the values are all set to default (eg just the guid for the owner although the datarow has been added)
          if (dr[childAssociationGuidColumnName] != System.DBNull.Value)
          {
            // Put in an association from the asset to the owner
            ResourceItem childItem = (ResourceItem)Item.GetItem(new Guid(dr[childAssociationGuidColumnName].ToString()), ItemLoadFlags.Default);
            if (typesAndAssociationsMap.ContainsKey(childItem.ResourceTypeGuid))
            {
              GeneralHelpers.SetResourceAssociationsVolatile((Guid)typesAndAssociationsMap[childItem.ResourceTypeGuid], rItem, new GuidCollection(childItem.Guid), true, false);
            }
            else
            {
              throw new InvalidAssociationException(childItem.Guid, (GuidCollectionUnique)GuidCollection.FromArray((Guid[])GeneralHelpers.GetArray(typesAndAssociationsMap.Values), true));
            }
          }
        }
      }
    }

    #endregion //Set Ownership

    #region GetOwnership
    /// <summary>
    /// Returns the item's table for the chosen data class, looked up by the data class guid.
    /// </summary>
    public static DataTable GetOwnership(ResourceItem rItem, OwnershipTypes oTypes)
    {
      Guid dataClassGuid = PercentageOwnershipHelpers.GetDCDependingOnRTandOT(rItem, oTypes);
      return rItem.Data.Tables[dataClassGuid];
    }

    /// <summary>
    /// True when that table holds any row.
    /// </summary>
    public static bool HasOwners(ResourceItem rItem, OwnershipTypes oTypes)
    {
      DataTable dataTable = GetOwnership(rItem, oTypes);
      if (dataTable.Rows.Count > 0)
        return true;
      else
        return false;
    }
    #endregion GetOwnership

    #region Owners
    /// <summary>
    /// With Recursive, the owners are applied across all linked fixed assets and each is saved.
    /// Otherwise only this item's rows and associations change, and nothing is saved.
    /// </summary>
    public static void SetOwners(ResourceItem oAsset, GuidCollection NewOwners, bool Recursive)
    {
      ArrayList UpdatedAssets = null;

      if (Recursive)
      {
        UpdatedAssets = new ArrayList();
        SetOwnersRecursive(oAsset, NewOwners, ref UpdatedAssets);
      }
      else
        CommonSetOwnershipCode(oAsset, NewOwners, OwnershipTypes.User_Department);

    }

    /// <summary>
    /// Depth-first walk over the fixed-asset-to-fixed-asset association in both directions. Each
    /// asset is added to UpdatedAssets before its neighbours are visited, so it is visited once and
    /// cycles end. Neighbours are loaded writeable and handled before this asset is updated and
    /// saved, so the farthest assets are saved first.
    /// </summary>
    public static void SetOwnersRecursive(ResourceItem oAsset, GuidCollection NewOwners, ref ArrayList UpdatedAssets)
    {
      GuidCollection userFixedAssets = null;
      GuidCollection userFixedAssetParents = null;
      ResourceItem oChildAsset = null;

      UpdatedAssets.Add(oAsset.Guid);

      userFixedAssets = GeneralHelpers.GetResourceAssociations(AssetConstants.constFixedAssetFixedAssetAssocTypeGuid,
                                                    oAsset.Guid, true);
      // Get parents and child fixed assets

      userFixedAssetParents = GeneralHelpers.GetResourceAssociations(AssetConstants.constFixedAssetFixedAssetAssocTypeGuid,
                                                                   oAsset.Guid, false);
      // Get parents
      if (userFixedAssetParents == null)
        userFixedAssetParents = new GuidCollection();
      // The guids from the first lookup are appended to the second lookup's list, which starts
      // empty when that lookup returns null.
      if ((userFixedAssets != null) && (userFixedAssets.Count > 0))
        foreach (Guid childFixedAssetGuid in userFixedAssets)
          userFixedAssetParents.Add(childFixedAssetGuid);


      if ((userFixedAssetParents != null) && (userFixedAssetParents.Count > 0))
        foreach (Guid assetGuid in userFixedAssetParents)
          if (!UpdatedAssets.Contains(assetGuid))
          {
            oChildAsset = (ResourceItem)Item.GetItem(assetGuid, ItemLoadFlags.Writeable);
            SetOwnersRecursive(oChildAsset, NewOwners, ref UpdatedAssets);
          }


      CommonSetOwnershipCode(oAsset, NewOwners, OwnershipTypes.User_Department);
      oAsset.Save();
    }


    /// <summary>
    /// Splits 100 percent evenly and gives the rounding remainder to the last owner, so the total
    /// is exactly 100. Example: with three owners, 100/3 rounds to 33.33, so the first two get
    /// 33.33 each (66.66) and the last gets 33.34. One owner gets 100, and an empty list throws.
    /// </summary>
    private static void CommonSetOwnershipCode(ResourceItem oAsset, GuidCollection NewOwners, OwnershipTypes oTypes)
    {
      decimal totalPercent = 0;

      if (NewOwners.Count == 0)
        throw new BrireRenException("Cannot have no owners");

      // decimal.Round rounds a midpoint to the even digit by default. Example: 32 owners give
      // 3.125, which rounds to 3.12; the first 31 total 96.72 and the last gets 3.28.
      decimal percent = decimal.Round(decimal.Divide(100, NewOwners.Count), 2);

      Dictionary<Guid, decimal> ownershipPercentages = new Dictionary<Guid, decimal>();

      for (int i = 0; i < NewOwners.Count - 1; ++i)
      {
        ownershipPercentages.Add(NewOwners[i], percent);
        totalPercent += percent;
      }

      if (0 < NewOwners.Count)
      {
        ownershipPercentages.Add(NewOwners[NewOwners.Count - 1], decimal.Round((100 - totalPercent), 2));
      }

      SetOwnership(oAsset, ownershipPercentages, oTypes);
    }

    #endregion Owners

    #region Cost Center

    /// <summary>
    /// Returns the cost center guids linked to the asset through the base asset to cost center
    /// association, or an empty collection when the lookup returns null.
    /// </summary>
    public static GuidCollection GetCostCenter(Guid guidAsset)
    {
      GuidCollection guidOwners;

      guidOwners = GeneralHelpers.GetResourceAssociations(
        AssetConstants.constBaseAssetToCostCenterAssocTypeGuid, guidAsset, true);

      return ((null != guidOwners) ? guidOwners : new GuidCollection());
    }

    /// <summary>
    /// Cost centers get the same even split, with the last one taking the remainder; the item is
    /// not saved.
    /// </summary>
    public static void SetCostCenter(ResourceItem oAsset, GuidCollection NewCostCenter)
    {
      CommonSetOwnershipCode(oAsset, NewCostCenter, OwnershipTypes.CostCenter);
    }
    #endregion Cost Center

    #endregion Public Functions
  }
}
