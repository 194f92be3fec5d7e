/*
 * A report toolbar with only save and print buttons. CreateChildControls lets the base ToolBar
 * build its table first, then creates both buttons through factory methods. It sets their tooltips
 * from ReportCtrl's resources and adds save before print. Save starts disabled and print enabled.
 * The Save and Print properties build the children if needed, so callers can reach the buttons,
 * for example to enable save, before rendering.
 */
using System;
using Brareza.NS.Utilities;
using Brareza.NS.UI.Controls;
using System.Resources;




namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Tool bar for the Report Control.  Most buttons do not exist as we are hosted in so many
	/// container pages that a UI Action based approach was just too complicated.
	/// </summary>
	public class ReportToolBar : ToolBar
	{
		#region fields

		protected ToolBarButton chartTBButton;
		protected ToolBarButton tableTBButton;
		protected ToolBarButton pivotTBButton;
		protected ToolBarButton graphTBButton;
		protected ToolBarButton saveTBButton;
		protected ToolBarButton printTBButton;

		protected ToolBarButton searchTBButton;
		protected ToolBarButton searchAgainTBButton;

		[NonSerialized] private BrarezaResourceManager m_resMgrReportCtrl;

		#endregion fields

		/// <summary>
		/// EnsureChildControls means this returns the built button even if nothing has created the
		/// children yet.
		/// </summary>
		public ToolBarButton Save
		{
			get
			{
				EnsureChildControls();
				return saveTBButton;
			}
		}
		public ToolBarButton Print
		{
			get
			{
				EnsureChildControls();
				return printTBButton;
			}
		}

		protected override void CreateChildControls()
		{
			// The base call creates the row that Add writes into and sets ChildControlsCreated, so
			// Add's own EnsureChildControls does not rebuild.
			base.CreateChildControls ();

			saveTBButton = (ToolBarButton) ToolBarButton.NewSaveButton(this.Page);
			printTBButton = (ToolBarButton) ToolBarButton.NewPrintButton(this.Page);

			this.saveTBButton.ToolTip = ResMgrReportCtrl.GetString("saveToolTip");
			this.printTBButton.ToolTip = ResMgrReportCtrl.GetString("printToolTip");
			this.Add(saveTBButton);
			this.Add(printTBButton);

			// Save stays disabled until a caller enables it through the Save property.
			saveTBButton.Enabled = false;
			printTBButton.Enabled = true;
		}

		private BrarezaResourceManager ResMgrReportCtrl
		{
			get
			{
				lock (this)
				{
					if (m_resMgrReportCtrl == null)
					{
						// The tooltip strings come from ReportCtrl's resources, not from this
						// class.
						m_resMgrReportCtrl = new BrarezaResourceManager(typeof(ReportCtrl));
					} 
				}
				return m_resMgrReportCtrl;
			}
		}
	}
}
