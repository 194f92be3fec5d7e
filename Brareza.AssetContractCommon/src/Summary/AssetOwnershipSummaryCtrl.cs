/*
 * Renders the ownership section of a resource summary page as a one-column HTML table.
 * CreateChildControls reads the resource guid from the "resourceguid" query string and asks the
 * data access layer for the owning records. It writes one linked row per returned record, or a
 * single localized "not assigned" row when none come back. The nested resource class supplies the
 * localized label and format strings.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Resource.Exceptions;

using System.Data;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ResourceManagement;
using Brareza.AssetContractCommon.Summary.DataAccessLayer;

namespace Brareza.AssetContractCommon.Summary
{
	// BEGIN AUTOCODE
	[Guid("1efbf3c2-a079-4259-80df-e8bc3f5f4bbb")]
	// END AUTOCODE
	public class AssetOwnershipSummaryCtrl: Control, INamingContainer
	{
		#region Protected class(es)
		/// <summary>
		/// Exposes localized strings looked up by key in the resources tied to
		/// AssetOwnershipSummaryCtrl.
		/// </summary>
		protected class AssetOwnershipSummaryCtrlStrings : BrarezaResourceManager
		{
			public AssetOwnershipSummaryCtrlStrings() : base(typeof(AssetOwnershipSummaryCtrl)) { }
			public string OWNERSHIP
			{
				get { return GetString("ownership"); }
			}
			public string BELONGS_TO_FORMAT
			{
				get { return GetString("belongs_to_format"); }
			}
			public string NOT_ASSIGNED
			{
				get { return GetString("not_assigned"); }
			}
		}
		#endregion

		#region Private Fields
		private Guid m_resGuid = Guid.Empty;
		#endregion

		#region Public Fields/Properties

		public Guid ResourceGuid
		{
			get { return m_resGuid; }
			set { m_resGuid = value; }
		}

		#endregion Public Fields
		protected AssetOwnershipSummaryCtrlStrings resMgr = new AssetOwnershipSummaryCtrlStrings();
		#region Protected methods
		protected override void CreateChildControls()
		{
			// A missing parameter raises InvalidResourceGuidException, while a present but
			// malformed value makes the Guid constructor throw a FormatException.
			string resourceguid = Page.Request.QueryString["resourceguid"];
			if(resourceguid == null)
			{
				throw new InvalidResourceGuidException();
			}

			ResourceGuid = new Guid(resourceguid);
			
			Controls.Clear();
			
			base.CreateChildControls ();

			HtmlTable tblOuter = new HtmlTable();
			this.Controls.Add(tblOuter);
			tblOuter.Width = "100%";

			HtmlTableRow htr;
			HtmlTableCell td;

			//Asset summary page
			string ownership_belongs_to_display = resMgr.BELONGS_TO_FORMAT;

			bool noItems = false;
			
			DataTable dt = DataAccessLayer<AssetOwnershipSummaryCtrlDAL>.Instance.spCMDB_Summary_AssetOwnershipSummaryCtrl_CreateChildControls(ResourceGuid);
			foreach(DataRow dr in dt.Rows)
			{
				// Header section
				htr = new HtmlTableRow();
				tblOuter.Rows.Add( htr );

				
				// Header description
				td = new HtmlTableCell();
				htr.Cells.Add( td );
				td.Attributes.Add("class" ,"tdRMLabel" );

				// Columns are read by position: 0 is the linked resource guid, 1 the last name, 2
				// the first name and 3 a numeric ID that becomes the format's second argument.
				Guid jobInChargeResourceGuid = (Guid)dr[0];
				string sLastName = dr[1].ToString();
				string sFirstName = dr[2].ToString();
				double jobInChargeID = Convert.ToDouble(dr[3]);

				// A one-character last name is replaced by the first name alone; otherwise the
				// label reads "Last, First", so "Smith" and "Ann" give "Smith, Ann".
				if (sLastName.Length == 1)
				{
					sLastName = sFirstName;
				} // if
				else
				{
					sLastName = String.Format("{0}, {1}", sLastName, sFirstName);
				} // else

				// The formatted text is HTML-encoded before it goes inside the anchor, because
				// InnerHtml is emitted as raw markup.
				string createEditItemElipsis = System.Web.HttpUtility.HtmlEncode(String.Format(ownership_belongs_to_display,sLastName, jobInChargeID.ToString()));
				
				string editcreateUrl = GeneralConstants.constUrlEditCreateResourcePage;
				td.InnerHtml = String.Format("<a href='{0}?itemguid={1}' target='_DataEdit'>{2}</a>", editcreateUrl,
					jobInChargeResourceGuid, createEditItemElipsis);

				// Set once any row is written; the check below adds the placeholder row only when
				// this stays false, that is, when the query returned no rows.
				noItems = true;
			}
			
			if(noItems == false)
			{
				// Header section
				htr = new HtmlTableRow();
				tblOuter.Rows.Add( htr );

				// Header description
				td = new HtmlTableCell();
				htr.Cells.Add( td );
				td.Attributes.Add("class" ,"tdRMLabel" );
				td.InnerHtml = resMgr.NOT_ASSIGNED;
			}

			// Marks the children as built so ASP.NET does not run CreateChildControls again for
			// this request.
			ChildControlsCreated = true;
		}

		protected override void OnLoad(EventArgs e) 
		{
			base.OnLoad(e);
		}
		#endregion
	}
}
