using Brareza.TaskManagement.Common;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Services;

namespace Brareza.TaskManagement.Web.ClientTask
{
	[Guid("1ef2cab9-fa62-47d2-aee4-2cf39f7f503b")]
	public class ClientTaskServersService : System.Web.Services.WebService
	{
		public ClientTaskServersService()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private IContainer components = null;
				
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The container is null here because InitializeComponent adds nothing.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		
		#endregion

		/// <summary>
		/// Invoke the RefreshTaskInstances on the ClientTaskServer in the NS.
		/// Forcing the ClientTaskServer to update all its cached task instances
		/// and corresponding versions from the database...
		/// </summary>
		[WebMethod]
		public void RefreshTaskServers()
		{
			// The true argument is passed straight through; the call makes client task servers
			// reload cached task instances and versions.
			RemotingProxy.RefreshTaskInstances(true);
		}
	}
}
