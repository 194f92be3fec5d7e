using System;
using Brareza.DotNetLib;
using Brareza.NS.ItemManagement;
using System.Collections;

namespace Brareza.TaskManagement.UI
{
	[System.Runtime.InteropServices.Guid("2d0f4df5-d51b-43cd-939e-6e84ab17512f")]
	public class JobsAndTasksFolder : PresentationFolder
	{
		internal System.Guid JobsAndTasksFolderGuid
		{
			get
			{
				return new System.Guid("455ae0db-ec74-455b-b262-89421c96908d");
			}
		}

		/// <summary>
		/// Returns the URL asssociated with this item. For the jobs and tasks folder
		/// the item guid in the URL is replaced by the guid of the portal page.
		/// </summary>
		/// <param name="args">Arguments that are to be included in the URL.</param>
		/// <returns></returns>
		public override string GetUrl (Hashtable args)
		{
			// if we're the parent of the Jobs folder for this product
			// we want to redirect to the portal page with the same guid 
			// that is registered for the portal page
			string url = base.GetUrl(args);
			if ( this.Guid == JobsAndTasksFolderGuid )
			{
				// Only the jobs and tasks folder points to the portal page: its own guid in the
				// URL is swapped for the portal page guid.
				url = url.Replace( this.Guid.ToString(), "eda78414-5225-4521-b4c2-bfdea6e17751" );
			}
			return url;
		}

		// If this is the jobs folder guid redirect to the portal page 
		// for the jobs
		protected override string OnGetBaseUrl (Hashtable args)
		{
			string url = base.OnGetBaseUrl (args);
			if ( this.Guid == JobsAndTasksFolderGuid )
			{
				// Goes with the guid swap in GetUrl so the link opens the portal page instead of
				// the folder's own page.
				url = "/Brareza/Console/PortalPage.aspx";
			}
			return url;
		}
	}
}
