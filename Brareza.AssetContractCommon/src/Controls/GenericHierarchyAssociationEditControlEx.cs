/*
 * Extends the hierarchy association edit control so that it always shows its child list. It also
 * takes its display name from its own localized strings instead of the base control's.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Runtime.InteropServices;
using Brareza.NS.Utilities;
using Brareza.NS.Security; 
using Brareza.NS.Exceptions;
using Brareza.Common;
using Brareza.AssetContractCommon.DataAccessLayer;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	///		A control for editing helper associations.
	/// </summary>
	[Guid("7F478691-CA22-4ba0-A011-B4B2FEAB43F3")]
	public class GenericHierarchyAssociationEditControlEx : GenericHierarchyAssociationEditControl
	{
		#region Constructor


		public GenericHierarchyAssociationEditControlEx()
		{
			// Set in the constructor, so every instance shows the child list.
			ShowChildList = true;
		}

		#endregion

		#region Overrides
		/// <summary>
		/// override the display name so the control can have a full page title, not just the tab name
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return ResMgr.GetString("txtstr_ctlname");
			}
		}
		#endregion

		/// <summary>
		/// Static, so every instance shares one manager, which is created the first time ResMgr is
		/// read.
		/// </summary>
		static GenericHierarchyAssociationEditControlExStrings m_resMgr = null;

		private GenericHierarchyAssociationEditControlExStrings ResMgr
		{
			get
			{
				if( m_resMgr == null )
				{
					m_resMgr = new GenericHierarchyAssociationEditControlExStrings();
				}
				return m_resMgr;
			}
		}

		/// <summary>
		/// The manager is built for GenericHierarchyAssociationEditControlEx, so its strings, such
		/// as txtstr_ctlname, are looked up for this derived type.
		/// </summary>
		[Guid("725b9452-3d4f-4386-993a-a19a83f84ab5")]
		protected class GenericHierarchyAssociationEditControlExStrings : BrarezaResourceManager
		{
			public GenericHierarchyAssociationEditControlExStrings() : base( typeof(GenericHierarchyAssociationEditControlEx) )
			{
			}
		}
	}
}
