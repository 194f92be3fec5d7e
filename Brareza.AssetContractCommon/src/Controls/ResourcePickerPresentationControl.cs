/*
 * Shows a resource picker parameter through the inherited PickerControl. SetValues takes a
 * ResourcePickerParameter and sets the picker's selection mode, localized button texts, tree query
 * and current selection. DataUpdate writes the picker's first selection back into the parameter.
 * LoadViewState restores the parameter from view state and applies it again, so the picker is
 * rebuilt on postback.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.Exceptions;
using Brareza.AssetContractCommon.DataAccessLayer;
using System.Text.RegularExpressions;
using Brareza.AssetContractCommon.TreeProvider;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;

namespace Brareza.AssetContractCommon.Controls
{
	[Guid("83ae6610-646b-4918-a00f-b95edc4cc9b7")]
	public class ResourcePickerPresentationControl : GenericItemPickerPresentationControl
	{
		/// <summary>
		/// Each property of this class reads one resource key for the picker's labels.
		/// </summary>
		private ResourcePickerPresentationControlStrings resMgr = new ResourcePickerPresentationControlStrings();

		
		#region ResourcePickerPresentationControlStrings
		private class ResourcePickerPresentationControlStrings : BrarezaResourceManager
		{
			public string ALL
			{
				get { return GetString("all"); }
			}
		
			public string SELECTALL
			{
				get { return GetString("selectall"); }
			}

			public string CLICKTO
			{
				get { return GetString("clickto"); }
			}

			public string CHANGE
			{
				get { return GetString("change"); }
			}

			public string CLICKTOCHANGE
			{
				get { return GetString("clicktochange"); }
			}
			


			public ResourcePickerPresentationControlStrings()
				: base(typeof(ResourcePickerPresentationControl))
			{
			}
		}
		#endregion





		public ResourcePickerPresentationControl()
		{

		}


		
		protected override void SetValues() 
		{
			EnsureChildControls();

			// With no data source there is nothing to apply. Any type other than
			// ResourcePickerParameter throws.
			if( m_DataSource == null ) return;

			if( !(m_DataSource is ResourcePickerParameter))
				throw new BrireRenException("DataSource must be a ResourcePickerParameter.");

			ResourcePickerParameter resourcePickerParam = (ResourcePickerParameter) m_DataSource;
			PickerControl.MultiSelect = resourcePickerParam.MultiSelect;
			PickerControl.NoItemString = resMgr.ALL;
			PickerControl.RemoveButtonAlternateText = resMgr.SELECTALL;
			PickerControl.RemoveButtonToolTip = resMgr.CLICKTO;
			PickerControl.ModifyButtonAlternateText = resMgr.CHANGE;
			PickerControl.ModifyButtonToolTip = resMgr.CLICKTOCHANGE;

			// See if the user has any resource-level restrictions
			string deniedUsersSql = SecurityMonitor.GetAccessDeniedSql();

			// The store procedure we are going to call takes the denied IDs from a comma-delimited string parameter...
			string deniedUsersString = "";
			// Collapses whitespace and doubles single quotes so the text fits inside an N'...'
			// literal. For example, "x = 'a'" followed by a newline becomes "x = ''a'' ".
			if (deniedUsersSql != null) {
				// Remove the newlines and double spaces from the SQL
				deniedUsersSql = Regex.Replace(deniedUsersSql, @"\s+", " ");
				// Double up the single quotes
				deniedUsersString = deniedUsersSql.Replace("'", "''");
			}


			// Passes four string arguments: the resource type GUID, the denied-access SQL text
			// (empty when there is none), Guid.Empty, and the start node GUID.
			PickerControl.SqlQuery = String.Format("spAssetHierarchyTree N'{0}', N'{1}', N'{2}', N'{3}'", 
								resourcePickerParam.ResourceTypeGuid.ToString(), deniedUsersString, Guid.Empty.ToString(), resourcePickerParam.StartNodeGuid.ToString());
			PickerControl.DataBind();

			// The old selection is cleared, and a new one is added only when the parameter reports
			// that it is filled.
			PickerControl.SelectedItems.Clear();

			if( resourcePickerParam.IsFilled ) 
				PickerControl.SelectedItems.Add(resourcePickerParam.SelectedItemGuid);
		}

		
		protected override void LoadViewState(object savedState) 
		{
			base.LoadViewState (savedState);
			// The "as" cast gives null when the entry is missing or has another type, and
			// SetValues then returns early.
			m_DataSource = ViewState["dataSource"] as ResourcePickerParameter;
			SetValues();
		}



		public override void DataUpdate(Parameter parameter) 
		{
			EnsureChildControls();

			if( m_DataSource == null ) return;

			if( !(m_DataSource is ResourcePickerParameter))
				throw new BrireRenException("DataSource must be a ResourcePickerParameter.");

			ResourcePickerParameter resourcePickerParam = (ResourcePickerParameter)m_DataSource;

			// Only the first selected item is kept. No selection is stored as Guid.Empty.
			if( PickerControl.SelectedItems.Count > 0 ) 
				resourcePickerParam.SelectedItemGuid = PickerControl.SelectedItems[0];
			else
				resourcePickerParam.SelectedItemGuid = Guid.Empty;
		}


		

	}
}
