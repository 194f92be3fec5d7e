using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

using Brareza.NS;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ResourceManagement;

using Brareza.AssetContractCommon.DataAccessLayer;

using Brareza.Resource;


namespace Brareza.AssetContractCommon.ResourceTypeDefinition.General
{
	[Serializable]
	[Guid("50EC43BA-055D-4f5c-A478-24B652ED3378")]
	public class UserDefinedResourceType : ResourceTypeItem
	{
		public UserDefinedResourceType()
		{
		}
		
		protected override void OnCreate()
		{
			string resourceTypeName = string.Empty;

			// Ensure that the given resource name is unused, if it's unused then let the name be 
			// in the else logic.
			DataAccessLayer<CommonDAL>.Instance.spCMDB_GetNewUserDefinedResourceTypeName( this.Name, CultureInfo.CurrentCulture.Name, out resourceTypeName );
			this.Name = resourceTypeName;

			EventLog.ReportInfo(String.Format( "The new created resource Type Name is {0}", this.Name ));
			base.OnCreate();
		}

		protected override void OnSave(bool bExistingItem)
		{			
			ResourceTypeItem baseResourceTypeItem = Item.GetItem( this.BaseResourceTypeGuid ) as ResourceTypeItem;
			// Throws if BaseResourceTypeGuid does not resolve to a ResourceTypeItem.
			this.ResourceTypeClassGuid = baseResourceTypeItem.ResourceTypeClassGuid;
			//Until the end, using AssetClassGuid get an error. So this is a workaroud.
			if(this.BaseResourceTypeGuid == new Guid("4e638fc6-0de4-4ea1-aeb9-d5d1e14a124f")){
				Guid AssetClassGuid = new Guid("F7BA8798-5B8D-4f3f-8662-AC3BA9B10538");
				this.ResourceTypeClassGuid = AssetClassGuid;
			}

			// Drop the views and SPs in case we are doing an edit.
			ResourceTypeAttributes resourceTypeAttributes = this.ResourceTypeAttributes;
			// The attributes still hold the old name here, so the names of the objects to drop
			// come from the previous type.
			string previousResourceTypeName = resourceTypeAttributes.ResourceTypeName;
			
			// Check for rename
			if ( String.Compare(this.Name, previousResourceTypeName) != 0 )
			{
				if ( bExistingItem == true )
				{
					string givenResourceTypeName = string.Empty;

					// Ensure that the given resource name is unused, if it's unused then let the name be 
					// in the else logic.
					DataAccessLayer<CommonDAL>.Instance.spCMDB_GetNewUserDefinedResourceTypeName( this.Name, CultureInfo.CurrentCulture.Name, out givenResourceTypeName );
					
					// If names are not the same, that means given resource type name has already been used
					// throw an exception, if it matches then it's just a rename, let it go to proceedure to 
					// rename tables, views and stored procs.
					if (String.Compare( this.Name, givenResourceTypeName, false ) != 0)
					{
						string errmsg = string.Format("could not rename Resource Type {0} to new name '{1}', since '{1}' already existed.", this.Guid, this.Name);
							
						EventLog.ReportError( errmsg );
						throw new Brareza.NS.Exceptions.BrireRenException(errmsg);	
					}
					else
					{
						// Views and procedures are dropped under their old names so they can be
						// rebuilt under the new name.
						DbUtils.DropView( EscapeSqlObjectName(resourceTypeAttributes.ResourceViewNameEscaped) );
						DbUtils.DropView( EscapeSqlObjectName(resourceTypeAttributes.ResourceItemViewNameEscaped) );
						DbUtils.DropView( EscapeSqlObjectName(resourceTypeAttributes.ResourceExactTypeViewNameEscaped) );
						DbUtils.DropView( EscapeSqlObjectName(resourceTypeAttributes.ResourceItemExactTypeViewNameEscaped) );
						DbUtils.DropView( EscapeSqlObjectName(resourceTypeAttributes.ResourceHierarchyViewNameEscaped) );
						DbUtils.DropView( EscapeSqlObjectName(resourceTypeAttributes.ResourceItemHierarchyViewNameEscaped) );
						DbUtils.DropView( EscapeSqlObjectName(resourceTypeAttributes.ResourceNonLocalizedViewNameEscaped) );
						DbUtils.DropView( EscapeSqlObjectName(resourceTypeAttributes.PartitionedResourceTypeViewNameEscaped) );
						DbUtils.DropView( EscapeSqlObjectName(resourceTypeAttributes.PartitionedResourceItemViewNameEscaped) );
						
						DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.LookupResourcesByKeysProcNameEscaped) );
						DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.LookupResourcesByBulkKeysProcNameEscaped) );
						DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.LookupResourcesByKeysExactTypeProcNameEscaped) );
						DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.LookupResourcesByKeysHierarchyProcNameEscaped) );
						
						if ( resourceTypeAttributes.IsPartitioned == true )
						{
							DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.DeletePartitionedResourceSqlProcNameEscaped ));
							DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.UpdatePartitionedResourceSqlProcNameEscaped ));
							DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.LoadPartitionedResourceSqlProcNameEscaped ));
							DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.MovePartitionedResourceToFolderSqlProcNameEscaped ));
							DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.LoadPartitionedResourceFromKeySqlProcNameEscaped ));
							DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.GetPartitionedResourceBasicInfoSqlProcNameEscaped ));
							DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.LoadAllSqlProcNameEscaped));
							DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.UpdatePartitionedResourceIsManagedSqlProcNameEscaped ));
							DbUtils.DropProc( EscapeSqlObjectName(resourceTypeAttributes.MessagingLoadSqlProcNameEscaped ));
		
							// Rename the original table for part-res
							string resourceTableName = resourceTypeAttributes.PartitionedResourceTableName;
							
							if ( DbUtils.TableExists(resourceTableName) == true )
							{
								// Build Default name of the table
								StringBuilder sb = new StringBuilder();
								// Example: the name "My Type/A.B" becomes
								// "RM_ResourceMy_Type_A_B", since double spaces are replaced
								// before single ones.
								sb.Append("RM_Resource");
								sb.Append( this.Name );
								sb.Replace("  ","_");
								sb.Replace(' ','_');
								sb.Replace('/','_');
								sb.Replace('.','_');

								string defaultName = sb.ToString();

								DataAccessLayer<CommonDAL>.Instance.spCMDB_Rename(resourceTableName,defaultName,null);
							}
						}
					}
				}
			}

			// The base save runs after the drops and the table rename; a rejected rename throws
			// earlier and skips it.
			base.OnSave(bExistingItem);
		}

		private string EscapeSqlObjectName(string objectName)
		{
			// "dbo.[Name]" becomes "Name", with everything from the last ']' on removed; a name
			// without "dbo.[" is returned unchanged.
			int nStartIndex = objectName.IndexOf("dbo.[");
			string actualObjectName = String.Empty;

			if(nStartIndex >= 0)
			{
				actualObjectName = objectName.Replace("dbo.[", String.Empty);
				int nEndIndex = actualObjectName.LastIndexOf("]");

				if(nEndIndex > 0)
				{					
					actualObjectName = actualObjectName.Remove(nEndIndex);
				}
			}
			else
			{
				actualObjectName = objectName;
			}

			return actualObjectName;
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage image )
		{
			// Get the new resource type icon as default icon
			return "/Brareza/AssetContractCommon/Images/ResourceTypes/new_resource_type16.png";
		}
	}
}
