/*
 * Global settings for asset ownership whose two enum values persist through XmlPersist. Saving
 * applies OwnershipStyle to the ownership data class and to the user and department association
 * types before the base save. OwnershipRule is stored but not read here. The item also supplies
 * its tree icon and the URL of its settings page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.Database.DataAccessLayer;
using Brareza.Resource;
using Brareza.NS.ResourceManagement;

namespace Brareza.AssetContractCommon.Settings
{
	[Guid("8BDFEB19-5490-4486-88AC-83F139E6AF68")]
	[Serializable]
	public class AssetContractGlobalSettings : GlobalSettings, IItemPresentation
	{
		/// <summary>
		/// OnSave maps single to cardinality 1 and treats multiple and multipleWarn the same way.
		/// </summary>
		public enum OWNERSHIP_STYLE : int{ single=0, multiple=1, multipleWarn=2 }
		
		public enum OWNERSHIP_RULE : int { userPrecedence=0, departmentPrecedence=1 }
		
		private OWNERSHIP_STYLE m_ownershipStyle;
		private OWNERSHIP_RULE m_ownershipRule;

		public AssetContractGlobalSettings()
		{
		}

		[XmlPersist]
		public AssetContractGlobalSettings.OWNERSHIP_STYLE OwnershipStyle
		{
			get {return m_ownershipStyle; }
			set {m_ownershipStyle = value; }
		}

		[XmlPersist]
		public AssetContractGlobalSettings.OWNERSHIP_RULE OwnershipRule
		{
			get {return m_ownershipRule; }
			set {m_ownershipRule = value; }
		}
		
		protected override void OnSave(bool bExistingItem)
		{
			List<Guid> reqDataClassPermission = new List<Guid>();
			reqDataClassPermission.Add(SecurityPermissionConstant.DataClassRead);
			reqDataClassPermission.Add(SecurityPermissionConstant.DataClassWrite);
						
			List<Guid> reqAssociationPermission = new List<Guid>();
			reqAssociationPermission.Add(SecurityPermissionConstant.ResourceAssociationRead);
			reqAssociationPermission.Add(SecurityPermissionConstant.ResourceAssociationWrite);
			
			// Each item is loaded with read and write permission for its kind and cast to its
			// editable type. If any of the three is null, nothing is changed, but the base save
			// still runs.
			EditableResourceDataClass ownershipDataClass = Item.GetItem(GeneralConstants.constOwnershipDataClassGuid, reqDataClassPermission, ItemLoadFlags.Default ) as EditableResourceDataClass;
			EditableResourceAssociationType userAssocType = Item.GetItem(AssetConstants.constFixedAssetUserAssocTypeGuid, reqAssociationPermission, ItemLoadFlags.Default ) as EditableResourceAssociationType;
			EditableResourceAssociationType deptAssocType = Item.GetItem(AssetConstants.constFixedAssetDepartmentAssocTypeGuid, reqAssociationPermission, ItemLoadFlags.Default ) as EditableResourceAssociationType;
			if ((ownershipDataClass != null) && (userAssocType != null) && (deptAssocType != null))
			{
				// single caps both association types at cardinality 1 with a radio-button editor.
				// Every other style sets -1 and uses check boxes.
				if( this.OwnershipStyle == OWNERSHIP_STYLE.single)
				{
					userAssocType.MaximumCardinality=1;
					deptAssocType.MaximumCardinality=1;

					ownershipDataClass.DataClassPresentation.EditControlClassGuid=new Guid("264F5832-0031-44f9-9F4D-5C8E38F1A322"); //radio buttons
				}
				else
				{
					userAssocType.MaximumCardinality=-1;
					deptAssocType.MaximumCardinality=-1;

					ownershipDataClass.DataClassPresentation.EditControlClassGuid=new Guid("dedb570e-4a1a-4579-89ad-0b5c0852c67d"); //check boxes
				}
				// For every style, the data class is made user-editable and both association types
				// are not.
				ownershipDataClass.UserEditable=true;				
				userAssocType.IsUserEditable=false;
				deptAssocType.IsUserEditable=false;
			
				// Save all together
				ownershipDataClass.Save();
				userAssocType.Save();
				deptAssocType.Save();
			}

			// The base save runs after the three item saves, or alone when any of the items failed
			// to load.
			base.OnSave( bExistingItem );
		}

		/// <summary>
		/// Specifies that the state of an item that is a settings class of this type.
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		protected override string OnGetTreeNodeImage(TreeNodeImage image)
		{
			return AssetContractCommonConstants.ImageURL + "cmdb_settings16.png";
		}

		/// <summary>
		/// Provides the base URL to which the query string is appended which specifies the item for which a page will be displayed.
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		protected override string OnGetBaseUrl(System.Collections.Hashtable args)
		{ 
			return "/Brareza/AssetContractCommon/AssetContractGlobalSettingsPage.aspx";
		}

	}

}
