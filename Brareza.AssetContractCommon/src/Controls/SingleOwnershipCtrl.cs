/*
 * Web panel that edits a single owner for a resource item by wrapping one SingleRAOwnershipCtrl
 * child. CreateChildControls asks PercentageOwnershipHelpers to derive the allowed association
 * types and the mapping data from ResourceDataClass, so that property must be set before the
 * control builds its children. DefaultValues and AttribValues seed the child's selection with one
 * owner Guid. saveAttribValues writes that selection back as a 100 percent ownership entry inside
 * one database context that is committed at the end.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS.Exceptions;
using Brareza.NS.UI;
using Brareza.NS.UI.Controls;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;
using Brareza.NS.ContextManagement;

using Brareza.Resource;
using Brareza.Common;

using Brareza.AssetContractCommon.Exceptions;
using Brareza.AssetContractCommon.Utilities;
using Brareza.AssetContractCommon.Controls.EditControls;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Summary description for SingleOwnershipCtrl
	/// </summary>
	[GuidAttribute("264F5832-0031-44f9-9F4D-5C8E38F1A322")]
	public class SingleOwnershipCtrl:
		Panel, INamingContainer, IDataClassEditControl
	{
		/// <summary>
		/// Child picker that holds the chosen owner; only the first entry of its AssociationsList
		/// is read or written here.
		/// </summary>
		private SingleRAOwnershipCtrl m_AssetRAEditCtrl;
		private GuidCollectionUnique m_permissableAssociations = new GuidCollectionUnique();
		/// <summary>
		/// Replaced in CreateChildControls by the table PercentageOwnershipHelpers.configure
		/// returns, then handed back to the helpers when old ownership associations are removed and
		/// new ones added.
		/// </summary>
		private Hashtable m_TypesAndAssociationsMap = new Hashtable();
		private string m_childAssociationGuidColumnName;
		private Guid m_itemReference;
		private DataClassForeignKey m_foreignKey;

		private SingleOwnershipCtrlStrings m_resMgr;
		private SingleOwnershipCtrlStrings ResMgr
		{
			get {if (m_resMgr == null) m_resMgr = new SingleOwnershipCtrlStrings(); return m_resMgr;}
		}

		[GuidAttribute("0A83CE73-040F-430d-911B-E49C51B8CA7D")]
		protected class SingleOwnershipCtrlStrings : BrarezaResourceManager
		{
			public SingleOwnershipCtrlStrings() : base(typeof(SingleOwnershipCtrl)){}
			public string Assoc_LabelStr {get {return GetString("Assoc_Label");}}
			public string OWNEREXPECTED {get {return GetString("Owner_Expected");}}
		}

		private Brareza.Resource.ResourceItem m_oResItem;

		private Brareza.Resource.EditableResourceDataClass m_oDataClass;

		protected Brareza.AssetContractCommon.Controls.EditControls.AssociationTypeEditControlCollection m_oColAssocTypeEditControls;

		private Brareza.AssetContractCommon.Controls.EditControls.DataClassEditControlCollection m_oColDataClassEditControls;
		
		private string m_tabName = string.Empty;

		private bool m_bReadOnly;

		public SingleOwnershipCtrl()
		{
			m_AssetRAEditCtrl = new SingleRAOwnershipCtrl();
		}

		protected virtual void InitControls()
		{
			// ReadOnly and TabName are copied once, when children are built, so later changes to
			// them do not reach the child.
			m_AssetRAEditCtrl.ReadOnly = ReadOnly;
			m_AssetRAEditCtrl.TabName = m_tabName;
			m_AssetRAEditCtrl.ReadOnly = ReadOnly;
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			
			// Needs ResourceDataClass set beforehand; the out values give the picker its allowed
			// association types and supply the column name used when saving.
			m_TypesAndAssociationsMap = PercentageOwnershipHelpers.configure(ResourceDataClass,out m_permissableAssociations,out m_childAssociationGuidColumnName,out m_itemReference,out m_foreignKey);
			
			m_AssetRAEditCtrl.PickerResourceAssociationTypes = m_permissableAssociations;
			m_AssetRAEditCtrl.AssociationLabel = ResMgr.Assoc_LabelStr;
			this.Controls.Add(m_AssetRAEditCtrl);
			
			InitControls();
			// TabName and the data class Guid are rendered as attributes on the panel element, so
			// m_oDataClass must be non-null by this point.
			this.Attributes.Add("TabName", m_tabName);
			this.Attributes.Add("InvClassGuid", this.m_oDataClass.Guid.ToString());
		}

		public string TabName
		{
			set { m_tabName = value;}
		}

		public bool ReadOnly
		{
			get { return m_bReadOnly;}
			set { m_bReadOnly = value;}
		}

		public ResourceItem ResourceItem
		{
			set { m_oResItem = value;}
		}

		public EditableResourceDataClass ResourceDataClass
		{
			get { return m_oDataClass;}
			set { m_oDataClass = value;}
		}
		
		public AssociationTypeEditControlCollection AssociationTypeEditControlCollection
		{
			set { m_oColAssocTypeEditControls = value;}
		}

		public DataClassEditControlCollection DataClassEditControlCollection
		{
			set { m_oColDataClassEditControls = value;}
		}

		public NameValueCollection DefaultValues
		{
			set
			{
				// Builds the children first so the picker exists before its selection is set.
				this.EnsureChildControls();
				// Keys are tried in order: the data class name plus .Owner, the data class Guid
				// plus .Owner, then plain Owner, and the first with a non-empty value wins. For a
				// class named Asset, a collection holding both asset.owner and owner yields the
				// asset.owner value.
				string sOwner = GetDefaultValueForKeys(value, m_oDataClass.Name + ".Owner", m_oDataClass.Guid.ToString() + ".Owner", "Owner");
				if (sOwner != null)
				{
					// The value must parse as a Guid, because the Guid constructor throws on any
					// other text.
					Guid OwnerGuid = new Guid(sOwner);
					m_AssetRAEditCtrl.AssociationsList = new GuidCollection(OwnerGuid);
				}
			}
		}

		public DataTable AttribValues
		{
			set
			{
				DataTable oDataTable = value;
				// A null or empty table leaves the picker's current selection unchanged.
				if (oDataTable == null || oDataTable.Rows.Count < 1)
					return;
				this.EnsureChildControls();
				
					DataRow drFirst = oDataTable.Rows[0];
					// Only the first row is read, and its Owner column must hold a Guid, because
					// the unboxing cast throws on DBNull or any other type.
					m_AssetRAEditCtrl.AssociationsList = new GuidCollection((Guid)drFirst["Owner"]);
			}
		}

		public ResourceItem GetResourceItem()
		{
			return m_oResItem;
		}

		public void saveAttribValues(DataTable dataTable)
		{
			// Validates before any database work: when an owner is picked, Item.GetItem must
			// resolve it to an Item, otherwise the localized owner-expected message is thrown and
			// nothing is saved.
			if (m_AssetRAEditCtrl.AssociationsList.Count > 0)
			{
				Item item = Item.GetItem(m_AssetRAEditCtrl.AssociationsList[0]) as Item;
				if (item == null)
				{
					throw new BrireRenException(ResMgr.OWNEREXPECTED);
				}
			}

			this.EnsureChildControls();

			// The removals and additions below run inside this context and are committed together
			// at the end.
			using (DatabaseContext dbContext = DatabaseContext.GetContext(true))
			{
				ResourceItem ResItem = GetResourceItem();

				// Existing ownership associations are removed only when the table has rows.
				if (dataTable != null && dataTable.Rows.Count > 0)
					PercentageOwnershipHelpers.RemoveExistingOwnershipResourceAssociation(ResItem, dataTable, m_TypesAndAssociationsMap, m_childAssociationGuidColumnName);
				Dictionary<Guid, decimal> OwnershipList = new Dictionary<Guid,decimal>();
				if (m_AssetRAEditCtrl.AssociationsList.Count > 0)
				{
					// The single owner always carries the full share of 100; with no selection the
					// list stays empty and is still passed on.
					OwnershipList.Add(m_AssetRAEditCtrl.AssociationsList[0], 100);
				}
					PercentageOwnershipHelpers.AddDataClassInfo(ResItem, OwnershipList, dataTable);
				
				// Association info is added again only for a non-empty table and a non-null
				// resource item.
				if (dataTable != null && dataTable.Rows.Count > 0 && ResItem != null)
				{
					PercentageOwnershipHelpers.AddResourceAssociationInfo(ResItem, dataTable, m_TypesAndAssociationsMap, m_childAssociationGuidColumnName);
				}
				dbContext.Commit();
			}
		}

		/// <summary>
		/// Returns the value for the first listed key whose first value is non-empty. It returns
		/// null when the collection or key list is null or empty, or when no key matches. Null or
		/// empty keys are skipped, and each key is lower-cased before lookup.
		/// </summary>
		protected string GetDefaultValueForKeys(NameValueCollection oColDefVals, params string[] sKeyList)
		{
			string sKeyValue;
			string sRetVal = null;
			if (oColDefVals != null && oColDefVals.Count > 0 && sKeyList != null && sKeyList.Length > 0)
			{
				foreach(string sKey in sKeyList)
				{
				if (sKey != null && sKey.Length > 0)
				{
					string[] values = oColDefVals.GetValues(sKey.ToLower());
					if (values != null)
					{
						sKeyValue = values[0];
						if (sKeyValue != null && sKeyValue.Length > 0)
						{

							sRetVal = sKeyValue;
							break;
						}
					}
				}
				}
			}
			return sRetVal;
		}
	}
}
