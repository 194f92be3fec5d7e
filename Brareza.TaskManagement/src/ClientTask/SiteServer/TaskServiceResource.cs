using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.SiteServer.Resources;

namespace Brareza.TaskManagement.ClientTask.SiteServer
{
	/// <summary>
	/// Site service resource of a task server; its associated filter holds the agents it manages.
	/// </summary>
	[Guid("2ef03107-5954-40ea-b430-cc9f479de2ca")]
	public class TaskServiceResource : SiteServiceResource
	{
		// The task service resource type guid is product data not in the code: unknown here.
		public static readonly Guid TaskServiceResourceTypeGuid = Guid.Empty;

		private const string AssociatedFilterHint = "associatedfilter";
		private static readonly Guid ManagedTaskAgentsFilterFolderGuid = new Guid("{bdcfa6d4-8239-4279-9711-71043968674c}");

		private string AssociatedFilterName
		{
			get { return Name + " Managed Task Agents"; }
		}

		/// <summary>
		/// A filter of this server's name left in the task agents filter folder, or Guid.Empty.
		/// </summary>
		public Guid FindLostAssociatedFilter()
		{
			foreach (Guid filter in Folder.GetChildrenByClassSet(ManagedTaskAgentsFilterFolderGuid, typeof(NSDataSrcBasedWithExplicitResourceCollection).GUID))
			{
				if (Item.GetInvariantName(filter) == AssociatedFilterName)
				{
					return filter;
				}
			}
			return Guid.Empty;
		}

		public void AttachAssociatedFilter(Guid filterGuid)
		{
			References.Add(filterGuid, AssociatedFilterHint, ItemReferenceType.RelatedChild);
		}

		public void CreateAssociatedFilter()
		{
			IItem filter = Item.CreateItem(ProductGuid, typeof(NSDataSrcBasedWithExplicitResourceCollection).GUID);
			filter.Name = AssociatedFilterName;
			filter.Save();
			Folder.MoveToFolder(filter.Guid, ManagedTaskAgentsFilterFolderGuid);
			AttachAssociatedFilter(filter.Guid);
		}
	}
}
