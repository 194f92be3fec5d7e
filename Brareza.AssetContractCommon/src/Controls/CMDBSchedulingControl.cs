using Brareza.NS.UI.Controls;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// The schedule control of CMDB item pages; users without write access see the schedule but cannot enable it.
	/// </summary>
	public class CMDBSchedulingControl : SchedulingControl
	{
		public bool EnableCMDBSchedule
		{
			get { return AllowUIEnable; }
			set { AllowUIEnable = value; }
		}
	}
}
