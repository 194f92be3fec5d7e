using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.StandardItems.Targeting;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// Base of the open/save providers of resource groups (resource targets): lists the saved groups;
	/// opening and saving a group's document is left to the derived provider.
	/// </summary>
	public abstract class ResourceGroupOpenSaveProvider : IOpenSaveProvider
	{
		public virtual IList<IOpenSaveItem> GetExistingObjects()
		{
			IList<IOpenSaveItem> resultList = new List<IOpenSaveItem>();
			foreach (DelayLoadIItem<ResourceTarget> target in DelayLoadItemHelper.GetDelayLoadItemsByClass<ResourceTarget>())
			{
				resultList.Add(new OpenSaveItemClass(target.Name, target.Guid.ToString()));
			}
			return resultList;
		}

		public abstract XmlDocument OpenObject(string id);

		public abstract string SaveObject(XmlDocument dataDocument);
	}
}
