/*
 * A GenericPicker whose DataBind fills in defaults before binding. With no report collection, it
 * lists the Guid column of ResourceHelper.ResourceReports(); with no label, it reads
 * ReportCollectionLabel from this class's own resources.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Web.UI;

namespace Brareza.NS.UI.Controls
{
	using Brareza.NS.Utilities;
	using Brareza.Common;

	[Obsolete("Please use the Brareza.WebControls selectors instead.")]
	[Guid("046c606d-7c0d-44b6-a6e6-da79c0000474")]
	[ToolboxData("<{0}:ResourcePickerCtrl runat=server></{0}:ResourcePickerCtrl>")]
	[DefaultProperty("Text")]
	public class ResourcePickerCtrl : GenericPicker
	{
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;

		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit(e);
		}

		public override void DataBind()
		{
			//Overrides the databind method to ensure that the reports collection is set.
			//Calls the base class functionality.

			if (null == (object)ReportCollection || 0 == ReportCollection.Count)
			{
				DataTable dtbl = ResourceHelper.ResourceReports();
				GuidCollection listBoundGuids = new GuidCollection();
				foreach(DataRow row in dtbl.Rows)
				{
					listBoundGuids.Add((Guid)row["Guid"]);
				}

				ReportCollection = listBoundGuids;
			}

			if (String.Empty == ReportCollectionLabel)
			{
				ReportCollectionLabel = this.ResMgr.GetString("ReportCollectionLabel");
			}

			base.DataBind();
		}

		private BrarezaResourceManager ResMgr
		{
			get
			{
				// Created lazily from ResourcePickerCtrl as the reflected type; the lock keeps it
				// to one instance if two threads ask at once.
				lock(this)
				{
					if (null == (object)this.m_resMgr)
						this.m_resMgr = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
				}
				
				return this.m_resMgr;
			}
		}
	}
}
