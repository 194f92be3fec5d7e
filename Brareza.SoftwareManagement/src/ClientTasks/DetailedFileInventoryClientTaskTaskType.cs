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
	/// TaskType for Client Task to instruct the client to report on a subset of installed files.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("7c3321f3-b33a-4812-b3c4-ec8389c8d6aa")]
	public class DetailedFileInventoryClientTaskTaskType : BaseClientTaskType
	{
		/// <summary>
		/// Constructor for DetailedFileInventoryClientTaskTaskType class
		/// </summary>
		public DetailedFileInventoryClientTaskTaskType()
		{
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <returns></returns>
		public override BaseTask OnCreateNew()
		{
			// Each call returns a new, unsaved task with an empty FileKeyXml.
			return new DetailedFileInventoryClientTask();
		}

		/// <summary>
		/// Overridden. Provides a more descriptive tooltip when creating a new item.
		/// </summary>
		public override string CreateNewToolTip
		{
			// This is the tooltip text shown to users when they create a new item.
			get { return "The DetailedFileInventoryClientTaskTaskType task will (do the following)"; }
		}
		
        
        
        
        /// <summary>
        /// The same image is used whatever treeNodeImage is asked for. It is also the large icon.
        /// </summary>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return @"/Brareza/SoftwareManagement/Images/softwareinventory20.gif";
        }

		
		/// <summary>
		/// Refers to icon for Large View in Management Console
		/// </summary>
		public override string LargeIconUrl
		{
			get
			{
				return @"/Brareza/SoftwareManagement/Images/softwareinventory20.gif";
			}
		}
	}
}
