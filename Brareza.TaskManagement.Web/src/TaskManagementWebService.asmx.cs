using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;

namespace Brareza.TaskManagement.Web
{
	/// <summary>
	/// A Web Service for use by functions within Brareza that wish to access Task data
	/// </summary>
	[System.Web.Services.WebServiceBinding(ConformsTo=System.Web.Services.WsiProfiles.BasicProfile1_1)]
	[System.Web.Services.WebService(Namespace="http://tempuri.org/")]
	[System.ComponentModel.ToolboxItem(false)]
	public class TaskManagementWebService : System.Web.Services.WebService
	{
		/// <summary>
		/// Reports the version of the assembly that holds this service, not the TaskAccess version
		/// from TaskAccess.aspx.
		/// </summary>
		[System.Web.Services.WebMethod]
		public string GetVersion()
		{
			return this.GetType().Assembly.GetName().Version.ToString();
		}
	}
}
