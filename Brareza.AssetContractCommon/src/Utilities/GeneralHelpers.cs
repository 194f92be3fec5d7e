using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Collections.ObjectModel;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;

using Brareza.Common;
using Brareza.DotNetLib;
using Brareza.Parameters;
using Brareza.Profiling;
using Brareza.Resource;
using Brareza.NS.StandardItems.Query;

using Brareza.AssetContractCommon.Utilities.DataAccessLayer;
using Brareza.WebControls;
using Brareza.AssetContractCommon.ItemActions;
using Brareza.AssetContractCommon.Operation.ItemActions;

namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	///		Summary description for GeneralHelpers.
	/// </summary>
	public sealed class GeneralHelpers
	{

		#region Relationship Helper Section

		/// <summary>
		/// Allocates a new Guid Collection for the Specified Association Type and Resource
		/// </summary>
		/// <param name="AssociationType"></param>
		/// <param name="oResourceItem"></param>
		/// <returns></returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> MakeNewAssociationCollection(Guid AssociationType, ResourceItem oResourceItem, bool ParentAssociation)
		{
			// The association type guid selects which list of the resource's parent or child
			// associations is created and returned.
			Guid oGuid = Guid.Empty;
			oGuid = oResourceItem.Guid;
			GuidCollection rtnValue = new GuidCollection();
			IResourceAssociations oResourceAssociations = null;
			Brareza.Common.Collections.Generic.ISet<Guid> oAssociatedResources = null;
			ResourceAssociationsCollection oResourceAssociationCollection = null;

			// Get the resource association type of the desired type
			Item oItem = Item.GetItem(AssociationType) as Item;
			// The cast yields null when the guid names an item that is not a
			// ResourceAssociationType; Load then receives that null.
			ResourceAssociationType oRAType = (oItem as ResourceAssociationType);

			ResourceAssociations oRA = new ResourceAssociations();
			// Loads the stored associations of this type for the resource, in the direction given
			// by ParentAssociation.
			oRA.Load(oRAType, oGuid, ParentAssociation);
			oResourceAssociations = oRA;
			// Parent lists hold resources above this one, child lists hold resources below; the
			// flag picks the matching side of the resource data.
			if (ParentAssociation)
				oResourceAssociationCollection = oResourceItem.Data.ParentResourceAssociations;
			else
				oResourceAssociationCollection = oResourceItem.Data.ChildResourceAssociations;

			// Add the new Association
			oResourceAssociationCollection.Add(oResourceAssociations);
			// The returned collection is the one held by the resource data, so callers that add or
			// remove guids change the resource itself.
			oAssociatedResources = oResourceAssociationCollection[AssociationType].Resources;

			return oAssociatedResources;
		}
        /// <summary>
        /// Reads the next asset tag counter from the database; returns -1 when the call leaves the
        /// out value unchanged.
        /// </summary>
        public int GenerateNextUniqueNumber()
        {
            int returnValue = -1;
            UtilitiesDAL.Instance.spGetAssetTagCounter(out returnValue);
            return returnValue;
        }

        /// <summary>
        /// Sets the list of associations of the given type for this Resource
        /// </summary>
        /// <param name="AssociationType"></param>
        /// <param name="oResourceItem"></param>
        /// <param name="NewAssociations"></param>
        /// <returns></returns>
        public static Hashtable SetResourceAssociations(
			Guid AssociationType, ResourceItem oResourceItem, GuidCollection NewAssociations, bool ParentAssociation, bool ClearBeforeAdd)
		{
			Brareza.Common.Collections.Generic.ISet<Guid> oCurrentAssociations = null;
			Hashtable failures = new Hashtable();

			// The requested association type has to exist on the chosen side of this resource
			// before any guid is added.
			ResourceAssociationsCollection test = (ParentAssociation ? oResourceItem.Data.ParentResourceAssociations : oResourceItem.Data.ChildResourceAssociations);
			if (test[AssociationType] == null)
			{
				throw new ArgumentException("Invalid arguments for specified association type");
			}

			// A null or empty list means nothing is held yet, so a fresh list is loaded and
			// attached to the resource.
			oCurrentAssociations = GetResourceAssociationsRef(AssociationType, oResourceItem, ParentAssociation);

			// Make sure we have a place to put the associations
			if (oCurrentAssociations == null || oCurrentAssociations.Count < 1)
			{
				oCurrentAssociations = MakeNewAssociationCollection(AssociationType, oResourceItem, ParentAssociation);
			}


			// Clear the current Associations
			if (ClearBeforeAdd)
			{
				// Clearing happens before the null check, so a call with ClearBeforeAdd and null
				// NewAssociations empties the list.
				oCurrentAssociations.Clear();

				// Add the new associations
				if (NewAssociations != null)
				{
					foreach (Guid guid in NewAssociations)
					{
						// Each target resource has to accept the same association type on the
						// opposite side: a parent link here needs a child list there, and the
						// reverse.
						ResourceAssociationsCollection test2 = (ParentAssociation ? ResourceItem.GetItem(guid).Data.ChildResourceAssociations : ResourceItem.GetItem(guid).Data.ParentResourceAssociations);
						// An unsupported target stops the whole call with an exception, and guids
						// added before it stay in the list.
						if (test2[AssociationType] == null)
							throw new ArgumentException("Invalid arguments for specified association type");
						else
							try
							{
								oCurrentAssociations.Add(guid);
							}
							catch (Exception ex)
							{
								// Failures are keyed by item name, so two failing items with the
								// same name make Hashtable.Add throw.
								failures.Add(Item.GetItem(guid).Name, ex.Message);
							}
					}
				}
			}
			else
			{
				// Unlike the clearing branch, this loop has no null check, so NewAssociations must
				// be non-null here.
				foreach (Guid guid in NewAssociations)
				{
					// only add if it's not already there
					if (!oCurrentAssociations.Contains(guid))
					{
						ResourceAssociationsCollection test2 = (ParentAssociation ? ResourceItem.GetItem(guid).Data.ChildResourceAssociations : ResourceItem.GetItem(guid).Data.ParentResourceAssociations);
						if (test2[AssociationType] == null)
							throw new ArgumentException("Invalid arguments for specified association type");
						else
							try
							{
								oCurrentAssociations.Add(guid);
							}
							catch (Exception ex)
							{
								failures.Add(Item.GetItem(guid).Name, ex.Message);
							}
					}
				}
			}
			// The returned table is empty when every guid was added or was already present.
			return failures;
		}// SetResourceAssociations(Guid AssociationType, ResourceItem oResourceItem, GuidCollection NewAssociations) 

		/// <summary>
		/// Sets the list of Volatile associations of the given type for this Resource
		/// </summary>
		/// <param name="AssociationType"></param>
		/// <param name="oResourceItem"></param>
		/// <param name="NewAssociations"></param>
		/// <returns></returns>
		public static void SetResourceAssociationsVolatile(
			Guid AssociationType, ResourceItem oResourceItem, GuidCollection NewAssociations, bool ParentAssociation, bool ClearBeforeAdd)
		{
			// Same flow as SetResourceAssociations but with no check of the association type on
			// either resource and no failure list.
			Brareza.Common.Collections.Generic.ISet<Guid> oCurrentAssociations = null;
			Hashtable failures = new Hashtable();

			// Get a copy of the current Associations
			oCurrentAssociations = GetResourceAssociationsRef(AssociationType, oResourceItem, ParentAssociation);

			// Make sure we have a place to put the associations
			if (oCurrentAssociations == null || oCurrentAssociations.Count < 1)
			{
				oCurrentAssociations = MakeNewAssociationCollection(AssociationType, oResourceItem, ParentAssociation);
			}


			// Clear the current Associations
			if (ClearBeforeAdd)
			{
				oCurrentAssociations.Clear();

				// Add the new associations
				if (NewAssociations != null)
				{
					foreach (Guid guid in NewAssociations)
					{
						oCurrentAssociations.Add(guid);
					}
				}
			}
			else
			{
				// NewAssociations must be non-null when ClearBeforeAdd is false.
				foreach (Guid guid in NewAssociations)
				{
					// only add if it's not already there
					if (!oCurrentAssociations.Contains(guid))
					{
						oCurrentAssociations.Add(guid);
					}
				}
			}
		}// SetResourceAssociationsVolatile(Guid AssociationType, ResourceItem oResourceItem, GuidCollection NewAssociations) 

		/// <summary>
		/// Removes the ResourcesToRemove contents from the ResourceItem's oResourceAssociations for the AssociationType
		/// </summary>
		/// <param name="oResourceItem"></param>
		/// <param name="ResourcesToRemove"></param>
		public static Hashtable RemoveAssociations(ResourceItem oResourceItem
			, GuidCollection ResourcesToRemove, Guid AssociationType, bool ParentAssociation)
		{
			Guid rtnGuid = Guid.Empty;
			rtnGuid = oResourceItem.Guid;
			GuidCollection rtnValue = new GuidCollection();
			Brareza.Common.Collections.Generic.ISet<Guid> oAssociatedResources = null;

			Hashtable failures = new Hashtable();

			// Get a copy of the current Associations
			oAssociatedResources = GetResourceAssociationsRef(AssociationType, oResourceItem, ParentAssociation);

			// Make sure we have a place to get from
			if (oAssociatedResources == null || oAssociatedResources.Count < 1)
			{
				oAssociatedResources = MakeNewAssociationCollection(AssociationType, oResourceItem, ParentAssociation);
			}

			foreach (Guid guid in ResourcesToRemove)
			{
				try
				{
					// Loops until every copy of the guid is gone, since the list may hold
					// duplicates.
					while (oAssociatedResources.Contains(guid))
					{
						oAssociatedResources.Remove(guid);
					}
				}
				catch (Exception ex)
				{
					// A failing removal is recorded and the rest of the guids are still processed.
					failures.Add(Item.GetItem(guid).Name, ex.Message);
				}
			} // end foreach (Guid guid in ResourcesToRemove)
			return failures;
		}// RemoveAssociations(ResourceItem oResourceItem, GuidCollection ResourcesToRemove) 

		/// <summary>
		/// Removes the ResourcesToRemove contents from the ResourceItem's oResourceAssociations for the AssociationType
		/// </summary>
		/// <param name="oResourceItem"></param>
		/// <param name="ResourcesToRemove"></param>
		public static void RemoveAssociationsVolatile(ResourceItem oResourceItem
			, GuidCollection ResourcesToRemove, Guid AssociationType, bool ParentAssociation)
		{
			Guid rtnGuid = Guid.Empty;
			rtnGuid = oResourceItem.Guid;
			GuidCollection rtnValue = new GuidCollection();
			Brareza.Common.Collections.Generic.ISet<Guid> oAssociatedResources = null;

			// Get a copy of the current Associations
			oAssociatedResources = GetResourceAssociationsRef(AssociationType, oResourceItem, ParentAssociation);

			// Make sure we have a place to get from
			if (oAssociatedResources == null || oAssociatedResources.Count < 1)
			{
				oAssociatedResources = MakeNewAssociationCollection(AssociationType, oResourceItem, ParentAssociation);
			}

			// ResourcesToRemove must be non-null; any removal error here goes to the caller.
			foreach (Guid guid in ResourcesToRemove)
			{
				while (oAssociatedResources.Contains(guid))
				{
					oAssociatedResources.Remove(guid);
				}
			} // end foreach (Guid guid in ResourcesToRemove)
		}// RemoveAssociationsVolatile(ResourceItem oResourceItem, GuidCollection ResourcesToRemove) 

		/// <summary>
		///  Gets a copy of the current resource association list 
		/// </summary>
		/// <param name="oResourceItem"></param>
		/// <param name="AssociationType"></param>
		/// <returns></returns>
		public static GuidCollection GetResourceAssociations(Guid AssociationType, Guid ResourceGuid, bool ParentAssociation)
		{
			//get the resource item
			ResourceItem oResourceItem = Item.GetItem(ResourceGuid) as ResourceItem;
			Brareza.Common.Collections.Generic.ISet<Guid> oAssociatedResources = null;
			GuidCollection rtnValue = new GuidCollection();

			// Get a copy of the current Associations
			oAssociatedResources = GetResourceAssociationsRef(AssociationType, oResourceItem, ParentAssociation);

			// Make sure we have a place to get from
			if (oAssociatedResources != null && oAssociatedResources.Count > 0)
			{
				rtnValue = new GuidCollection(oAssociatedResources);
			}

			return rtnValue;
		}

		/// <summary>
		///  Gets a reference to the current resource association list 
		/// </summary>
		/// <param name="oResourceItem"></param>
		/// <param name="AssociationType"></param>
		/// <returns></returns>
		public static Brareza.Common.Collections.Generic.ISet<Guid> GetResourceAssociationsRef(Guid AssociationType, ResourceItem oResourceItem, bool ParentAssociation)
		{
			IResourceAssociations oResourceAssociations = null;
			Brareza.Common.Collections.Generic.ISet<Guid> oAssociatedResources = null;

			try
			{
				// A missing type or broken lookup leaves oResourceAssociations null, and the
				// method then returns null.
				if (ParentAssociation)
					oResourceAssociations = oResourceItem.Data.ParentResourceAssociations[AssociationType];
				else
					oResourceAssociations = oResourceItem.Data.ChildResourceAssociations[AssociationType];
			}
			catch // the lookup may throw, and testing for null first would mean querying twice
			{ }

			// Only return the associations if there are any
			if (oResourceAssociations != null && oResourceAssociations.Resources.Count > 0)
			{
				oAssociatedResources = oResourceAssociations.Resources;
			}

			return oAssociatedResources;
		}

		#endregion Relationship Helper Section


        /// <summary>
        /// Finds contracts of any type that cover the resource, matched by serial number.
        /// </summary>
        public static GuidCollection GetCoveringContract(Guid resourceGuid)
        {
            return GetCoveringContract(resourceGuid, System.Guid.Empty);
        }

        /// <summary>
        /// Returns an empty collection when either product is missing or when any error occurs,
        /// since all exceptions are swallowed.
        /// </summary>
        public static GuidCollection GetCoveringContract(Guid resourceGuid, Guid contractTypeGuid)
        {
            GuidCollection covered = new GuidCollection();

            try
            {
                // check if Asset and Contract Core products are installed
                if (GeneralUtilities.IsContractProductInstalled() && GeneralUtilities.IsAssetProductInstalled())
                {
                    // Contracts are joined to the hardware by serial number; null and empty
                    // serials are excluded so they cannot match unrelated hardware.
                    string sqlcmdtxt = @"
						SELECT DISTINCT lh.[_ResourceGuid], vr.[Name]
						FROM Inv_Covered_Hardware lh
							JOIN vResourceItem vr ON (lh.[_ResourceGuid] = vr.[Guid])
							JOIN Inv_Serial_Number sn ON (lh.[Serial Number] = sn.[Serial Number])
						WHERE (sn.[_ResourceGuid] = @ResourceItemGuid)
							AND (lh.[Serial Number] IS NOT NULL)
							AND (lh.[Serial Number] <> N'')";

                    // Guid.Empty means no contract type filter.
                    if (contractTypeGuid != Guid.Empty)
                    {
                        sqlcmdtxt += " AND (vr.[ResourceTypeGuid] = @ContractResourceTypeGuid)";
                    }
                    sqlcmdtxt += " ORDER BY vr.[Name]";

                    using (DatabaseContext ctx = DatabaseContext.GetContext())
                    {
                        SqlCommand cmd = ctx.CreateCommand(sqlcmdtxt) as SqlCommand;
                        cmd.Parameters.AddWithValue("@ResourceItemGuid", resourceGuid);
                        // Always added; when the filter clause is left out the database ignores
                        // this unused parameter.
                        cmd.Parameters.AddWithValue("@ContractResourceTypeGuid", contractTypeGuid);

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Only the contract guid is kept; the name column is read only for
                                // ordering and DISTINCT.
                                covered.Add(reader.GetGuid(0));
                            }
                            reader.Close();
                        }
                    }
                }
            }
            catch
            {
            }

            return covered;
        }

		/// <summary>
		/// retreives the edit URL from the ResourceItemActionSummaryExtend on recource if it applies
		/// </summary>
		/// <param name="guidItem"></param>
		/// <returns></returns>
		public static string GetEditURL(Guid guidItem)
		{
			string editUrl = null;			
			// Item.GetItem may return null for an unknown guid, and the overload below reads
			// oItem.Guid.
			Brareza.NS.ItemManagement.Item oItem = (Item)Item.GetItem(guidItem);
			editUrl = GeneralHelpers.GetEditURL(oItem);		
			return editUrl;
		}


		/// <summary>
		/// retreives the edit URL from the ResourceItemActionSummaryExtend on recource if it applies
		/// </summary>
		/// <param name="oItem"></param>
		/// <returns></returns>
		public static string GetEditURL(Item oItem)
		{
			// Fixed guid of the edit action item whose rules decide whether an edit URL exists.
			Guid resourceItemEditGuid = new Guid("5ab243ee-443c-4034-a3e8-1d6f0c46ee2a");
			string editUrl = null;	
			GuidCollection coll = new GuidCollection(oItem.Guid);

			ResourceItemActionSummaryExtend oRia = Item.GetItem(resourceItemEditGuid) as ResourceItemActionSummaryExtend;
			bool applies = oRia.DoesItemActionApply(coll);
			// Returns null when the edit action does not apply to this item.
			if (applies)
			{
				editUrl = oRia.GetItemActionUrl(oItem.Guid);
			}  
			return editUrl;
		}

        public static HtmlAnchor GetNewAnchor(string DisplayText,string AnchorUrl)
        {
            HtmlAnchor oAnchor = new HtmlAnchor();
            // The link opens in a new browser window.
            oAnchor.Target = "_blank";
            oAnchor.HRef = AnchorUrl;
            oAnchor.InnerText = DisplayText;
            return oAnchor;
        }

		/// <summary>
		/// Adds a new row of data to the passed in ResourceDataClass and Resource
		/// </summary>
		/// <param name="oResource"></param>
		/// <param name="guidDataClass"></param>
		/// <param name="DataToAdd"></param>
		public static void AddDataClassRow(ResourceItem oResource, Guid guidDataClass, System.Collections.Hashtable DataToAdd)
		{
			ResourceDataTable  rdtResource = null;
			DataRow drUpdatedPacket  = null;

			// The data class must already have a table on the resource; each key in DataToAdd must
			// name a column of it.
			rdtResource = oResource.Data.Tables[guidDataClass];
			drUpdatedPacket = rdtResource.NewRow();

			foreach(System.Collections.DictionaryEntry nv in DataToAdd)
			{
				// Values go in as given, so their types must fit the column types or the
				// assignment throws.
				drUpdatedPacket[nv.Key.ToString()] = nv.Value;
			}
 			// The row is only added to the in-memory table; nothing here writes it to the
 			// database.
 			rdtResource.Rows.Add(drUpdatedPacket);
		}


        /// <summary>
        /// Get Array from the given collection with object class
        /// </summary>
        /// <param name="inputCollection"> The collection to convert to Array</param>
        /// <returns></returns>
        public static Array GetArray(ICollection inputCollection)
        {
            return GetArray(inputCollection, typeof(object));
        }


        /// <summary>
        /// Gets the defined Array with the specified type from the specified collection.
        /// </summary>
        /// <param name="inputCollection">The collection to convert to Array.</param>
        /// <param name="targetType">The Type of elements in the target Array.</param>
        /// <returns></returns>
        public static Array GetArray(ICollection inputCollection, Type targetType)
        {
            Array targetArray;

            if (inputCollection != null)
            {
                ArrayList al = new ArrayList(inputCollection);
                // Every element must be assignable to targetType or ToArray throws
                // InvalidCastException.
                targetArray = al.ToArray(targetType);
            }
            else
            {
                throw new ArgumentNullException("inputCollection");
            }

            return targetArray;
        }


        /// <summary>
        /// Creates a hyperlink of display name and a URL given an item's guid
        /// </summary>
        /// <param name="itemGuid">The guid of the item for which we are creating a link</param>
        /// <returns> A string that contains a HTML hyperlink </returns>
        public static string GetHyperLinkForItem(Guid itemGuid)
        {
            return GetHyperLinkForItem(itemGuid, string.Empty);

        }


        /// <summary>
        /// Creates a hyperlink of a given name and a URL given an item's guid
        /// </summary>
        /// <param name="itemGuid">The guid of the item for which we are creating a link</param>
        /// <param name="displayName">The name to use for the hyperlink</param>
        /// <returns></returns>
        public static string GetHyperLinkForItem(Guid itemGuid, string displayName)
        {
            string itemLink = string.Empty;

            // Only BrireRenException is caught and logged; the link then stays empty, which callers
            // treat as failure.
            try
            {
                // The name is HTML-encoded before being placed in the markup; the URL is not.
                itemLink = string.Format("<a href=\"{0}\">{1}</a>",
                    GetResourceManagerUrl(itemGuid),
                    HttpUtility.HtmlEncode(string.IsNullOrEmpty(displayName) ? Item.GetName(itemGuid) : displayName)
                    );
            }
            catch (BrireRenException ex)
            {
                EventLog.ReportException(string.Format("Unable to get hyperlink for item {0}", itemGuid), ex);
            }

            return itemLink;
        }

        /// <summary>
        /// return the url to the resource manager
        /// </summary>
        /// <param name="itemGuid">guid of item that the link points to</param>
        /// <returns></returns>
        public static string GetResourceManagerUrl(Guid itemGuid)
        {
            // BaseBrarezaUrl must end with a slash because the relative path has no leading one.
            return Brareza.NS.Server.BaseBrarezaUrl + string.Format("Console/Dashboard/DashboardView.aspx?ResourceGuid={0}", itemGuid.ToString());
        }

        /// <summary>
        /// Creates a link of display name and a URL given an item's guid; 
        /// when the item doesn't have a URL, returns display name 
        /// </summary>
        /// <param name="itemGuid">guid of the item for which we are creating a link</param>
        /// <returns></returns>
        public static string GetDisplayLinkForItem(Guid itemGuid)
        {
            return GetDisplayLinkForItem(itemGuid, string.Empty);
        }


        /// <summary>
        /// Creates a link of the specified name and a URL given an item's guid; 
        /// when no link can be created, returns the item's guid 
        /// </summary>
        /// <param name="itemGuid">The guid of the item for which we are creating a link</param>
        /// <param name="displayName">The name to use for the hyperlink</param>
        /// <returns></returns>
        public static string GetDisplayLinkForItem(Guid itemGuid, string displayName)
        {
            string itemLink = GetHyperLinkForItem(itemGuid, displayName);

            // Falls back to the guid text so the caller always has something to show.
            if (itemLink == string.Empty)
            {
                return itemGuid.ToString();
            }
            else
            {
                return itemLink;
            }
        }


        /// <summary>
        /// Returns the URL to the Edit/CreateItemUI.
        /// </summary>
        /// <param name="itemGuid">The unique identifier for the specified item.</param>
        /// <returns></returns>
        private static string GetEditCreateResourceUrl(Guid itemGuid)
        {
            // This path has a leading slash, unlike the dashboard URL, so the joined URL holds a
            // double slash when the base ends with one.
            return Brareza.NS.Server.BaseBrarezaUrl + string.Format("/AssetContractCommon/Manager/EditCreateResource.aspx?ItemGuid={0}", itemGuid.ToString());

        }


        /// <summary>
        /// This version of the method has 1 parameter, the guid of item to get an edit link for                       
        /// </summary>
        /// <param name="itemGuid">item to get the edit link for</param>
        /// <returns>Hyperlink to the edit resource UI, or the item's guid</returns>
        /// <example>
        /// val = GeneralHelpers.GetEditLinkForItem(Guid);            
        /// </example> 
        public static string GetEditLinkForItem(Guid itemGuid)
        {
            return GetEditLinkForItem(itemGuid, string.Empty);
        }


        /// <summary>
        /// This version of the method has 2 parameters, the guid of item to get an edit link for
        /// and the desired display name                       
        /// </summary>
        /// <param name="itemGuid">The guid of item to get the edit link for.</param>
        /// <param name="displayName">The display name to use for the link.</param>
        /// <returns>Hyperlink to the edit resource UI, or the item's guid</returns>
        /// <example>
        /// val = GeneralHelpers.GetEditLinkForItem(Guid);    
        /// </example>        
        public static string GetEditLinkForItem(Guid itemGuid, string displayName)
        {
            // Declare the local variables
            string itemLink = GetEditHyperLinkForItem(itemGuid, displayName);

            // Falls back to the guid text when the link could not be built.
            if (itemLink == string.Empty)
            {
                return itemGuid.ToString();
            }
            else
            {
                return itemLink;
            }
        }


		/// <summary>
		/// Creates a hyperlink of the specified name and a URL given an item's guid
		/// </summary>
        /// <param name="itemGuid">The guid of the item for which we are creating a link.</param>
		/// <param name="displayName">The name to use for the hyperlink</param>
		/// <returns></returns>
        private static string GetEditHyperLinkForItem(Guid itemGuid, string displayName)
		{
			string itemLink = string.Empty;

			try
			{
                itemLink = string.Format("<a href=\"{0}\">{1}</a>",
                    GetEditCreateResourceUrl(itemGuid),
                    HttpUtility.HtmlEncode(string.IsNullOrEmpty(displayName) ? Item.GetName(itemGuid) : displayName)
                    );
			}
			catch (BrireRenException ex)
			{
				EventLog.ReportException(string.Format("Unable to get the edit hyperlink for item {0}", itemGuid), ex);
			}

            return itemLink;
        }
		

        /// <summary>
        /// Parses the enum value given as an object and logs any errors that occur
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public static object ParseEnumLogErrorsObject(System.Type enumType, object enumValue)
        {
            // Any non-string value becomes null and so yields the default.
            string stringValue = enumValue as string;
            return ParseEnumLogErrors(enumType, stringValue);
        }

        /// <summary>
        /// Parses the enum value and logs any errors that occur
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public static object ParseEnumLogErrors(System.Type enumType, string enumValue)
        {
            // The default is the enum's first value by numeric order, as returned by
            // Enum.GetValues.
            return ParseEnumLogErrors(enumType, enumValue, Enum.GetValues(enumType).GetValue(0));
        }

        /// <summary>
        /// Parses the enum value and logs any errors that occur
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="enumValue"></param>
        /// <param name="defaultEnumValue"></param>
        /// <returns></returns>
        public static object ParseEnumLogErrors(System.Type enumType, string enumValue, object defaultEnumValue)
        {
            object retVal = defaultEnumValue;

            // Null or empty input returns the default without logging.
            if (enumValue != null && enumValue.Length > 0)
            {
                try
                {
                    // Parsing is case sensitive, and a numeric string parses even when no member
                    // has that value.
                    retVal = Enum.Parse(enumType, enumValue);
                }
                catch (ArgumentException ex)
                {
                    // Bad names are logged and the default is returned; other exceptions
                    // propagate.
                    EventLog.ReportException(string.Format("Unable to parse Enum value.  Type --{0}--, Value --{1}--", enumType.Name, enumValue), ex);
                }
                catch
                {
                    throw;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Returns the list of parent items with a relationship to the child item.
        /// </summary>
        /// <param name="ChildItemGuid">Unique identifier of the child item.</param>
        /// <returns></returns>
        public static List<Guid> GetItemReferenceParentGuids(Guid ChildItemGuid)
        {
            return UtilitiesDAL.Instance.spCMDB_GetItemReferenceParentGuids(ChildItemGuid);
        }


        /// <summary>
        /// populates the status panel with status messages and returns true when successful.
        /// </summary>
        /// <param name="spc">The staus pannel control to populate.</param>                
        /// <returns>boolean</returns>
        public static bool PopulateStatusMsgPanel(List<StatusMsg> StatusMsgList, StatusPanelControl spc)
        {
            bool bSuccess = true;

            foreach (StatusMsg smsg in StatusMsgList)
            {
                spc.AddMessage(smsg.Msg, smsg.Type);
                // Every message is added even after a failure; the result is false if any message
                // is a failure.
                if (smsg.Type == Brareza.WebControls.StatusType.Error)
                {
                    bSuccess = false;
                }
            }

            return bSuccess;
        }


	}// GeneralHelpers() 

	/// <summary>
	/// This class handles helper methods for Enum manipulation
	/// </summary>
	public sealed class EnumHelper
	{
		/// <summary>
		/// Compares string and enum values
		/// </summary>
		/// <param name="stringValue"></param>
		/// <param name="enumValue"></param>
		/// <returns></returns>
		public bool IsEqual(string stringValue, Enum enumValue)
		{
			bool bIsEqual = false;
			// Compares by exact, case-sensitive name; a value with no named member gives null and
			// never matches a non-null string.
			if (Enum.GetName(enumValue.GetType(), enumValue) == stringValue)
				bIsEqual = true;
			return bIsEqual;
		}
	}
}
