/*
 * Renders a page title as a one-row table: an optional hierarchy icon with a tooltip and a spacer
 * cell, then a non-wrapping label. The text and hierarchy flag come either from DataBind, which
 * reads them from an item, or from the Text and HierarchyManaged properties. Either must happen
 * before child controls are created, because CreateChildControls reads both values once.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Resources;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	[DefaultProperty("Text"), ToolboxData("<{0}:PageTitle runat=server></{0}:PageTitle>"),Guid("931f59ef-25f9-4da0-a125-7c753d207c07")]
	public class HierarchyPageTitleCtrl : System.Web.UI.WebControls.WebControl, INamingContainer
	{
		protected override void  CreateChildControls()
		{
			base.CreateChildControls();

			mTable = new Table();
			this.Controls.Add(mTable);
			mTable.ID = "tblPageTitle";
			mTable.CellPadding = 0;
			mTable.CellSpacing = 0;

			TableRow trTitle = new TableRow();
			mTable.Rows.Add(trTitle);

			// The image and spacer cells exist only if the flag is set at creation time; changing
			// HierarchyManaged afterwards neither adds nor removes them.
			if (mHierarchyManaged)
			{
				BrarezaResourceManager resourceManager = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();
				TableCell tdImage = new TableCell();
				trTitle.Cells.Add(tdImage);
				mImage = new Image();
				mImage.ID = "imgPageTitleImage";
				mImage.ImageUrl = "/Brareza/images/icn20Hierarchy.gif";
				mImage.ImageAlign = ImageAlign.Middle;
				mImage.ToolTip = resourceManager.GetString("hierarchyManaged");
				tdImage.Controls.Add(mImage);

				TableCell tdIndent = new TableCell();
				trTitle.Cells.Add(tdIndent);
				LiteralControl ltl = new LiteralControl("&nbsp");
				tdIndent.Controls.Add(ltl);
			}

			TableCell tdLabel = new TableCell();
			trTitle.Cells.Add(tdLabel);
			tdLabel.Style.Add("padding-bottom", "6px" );
			tdLabel.Style.Add("padding-top", "4px" );
			tdLabel.Wrap = false;
			mLabel = new Label();

			tdLabel.Controls.Add(mLabel);
			mLabel.ID = "lblPageTitle";
			mLabel.CssClass = "txtTitle";
			// The text is copied at this point, so setting Text after child controls exist does
			// not update the label.
			mLabel.Text = mText;

			// Marking the children as created keeps EnsureChildControls from building the table a
			// second time.
			this.ChildControlsCreated = true;
		}

		public override void DataBind()
		{
			base.DataBind();

			// The check runs after base binding; with no item set, binding throws instead of
			// leaving an empty title.
			if(mDataSource == null)
				throw new NullReferenceException("DataSource cannot be null");

			mText = mDataSource.Name;
			mHierarchyManaged = ItemHelper.IsHierarchyManaged(mDataSource);
		}

		public string Text
		{
			set{ mText = value;}
			get{ return mText; }
		}

		public bool HierarchyManaged
		{
			set{ mHierarchyManaged = value;}
			get{ return mHierarchyManaged; }
		}

		public IItem DataSource
		{
			set{ mDataSource = value; }
			get { return mDataSource; }
		}

		#region Member Variables

		private string mText = string.Empty;
		private Table	mTable;
		private Label	mLabel;
		private Image	mImage;
		private bool	mHierarchyManaged;
		IItem			mDataSource = null;
		#endregion


	}
}
