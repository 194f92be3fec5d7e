using System;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.TaskManagement;
using Brareza.TaskManagement.ClientTask;
using System.Xml.XPath;


namespace Brareza.SoftwareManagement.ClientTasks
{
	/// <summary>
	/// TaskType for Client Task to turn on a target machine using a Wake-On-LAN request
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("24aa4331-e1a5-43ef-94f2-d4be8fcf3d55")]
	public class WakeOnLanType : BaseClientTaskType
	{
		/// <summary>
		/// Constructor for WakeOnLanType class
		/// </summary>
		public WakeOnLanType()
		{
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <returns></returns>
		public override BaseTask OnCreateNew()
		{
			// Each call creates a new WakeOnLan task with its fixed advanced settings.
			return new WakeOnLan();
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			// The same image is returned whatever treeNodeImage is asked for.
			return @"/Brareza/Console/Images/icnFavorite.gif";
		}
		
		/// <summary>
		/// Refers to icon for Large View in Management Console
		/// </summary>
		public override string LargeIconUrl
		{
			get
			{
				return @"/Brareza/Console/Images/icnFavorite.gif";
			}
		}
	}
}
