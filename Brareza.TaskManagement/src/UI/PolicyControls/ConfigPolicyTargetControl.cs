/*
 * Policy target control for configuration policies that keeps all the behaviour of
 * BasePolicyTargetControl and only supplies a localized description, read from this type's
 * resource manager under the appliedTo key.
 */
namespace Brareza.TaskManagement.UI.PolicyControls
{
	using System;
	using System.Data;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Brareza.TaskManagement.UI;
	using Brareza.TaskManagement.UI.Controls;
	using Brareza.NS.UI.Controls;
	using Brareza.TaskManagement;
	using Brareza.WebControls;
	using Brareza.NS;
	using Brareza.NS.Utilities;

	[Guid("7a4af99e-b4ea-4aa1-9185-807f45a47e05")]
	public class ConfigPolicyTargetControl : BasePolicyTargetControl
	{
        // used to retrieve localized resources of the name given
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ConfigPolicyTargetControl));

		public ConfigPolicyTargetControl()
		{}

		public override string ControlDescription
		{
			get
			{
				return _rm.GetString("appliedTo");
			}
		}
  
 
	}

 
}
