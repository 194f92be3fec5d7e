using Brareza.NS.ItemManagement;
using System;
using System.Xml;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.Constants;
using Brareza.Common;

namespace Brareza.SoftwareManagement.ItemActions
{
	[Serializable]
	[System.Runtime.InteropServices.GuidAttribute("C2991712-9683-47dd-9596-B1385C5AB443")]
	public class UpgradePackage : SMFItemAction, IItemAction, IItemActionCallback
	{
		protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml (itemNode);
		}

		public override bool DoesItemActionApply(Guid itemGuid)
		{
			GuidCollection guids = new GuidCollection();
			guids.Add(itemGuid);
			return DoesItemActionApply(guids);
		}
        
		/// <summary>
		/// The action applies only when a repository UNC is configured and every item is a
		/// non-library software package. An empty selection with a configured UNC returns true.
		/// </summary>
		public override bool DoesItemActionApply(GuidCollection itemGuids)
		{
			// We can not upgrade a software package
			// 1. If we do not have a UNC for the PackageRepository (we wouldn't have anywhere to put the package)
			// OR
			// 2. If any of the items are a library item package
            //    or not a software package

			// Do not allow UpgradePackage if the item guids are not a package, or of the SourceType 'Library.'
			PackageRepositoryConfig config = (PackageRepositoryConfig) Item.GetItem(Guids.PackageRepositoryConfig);
			if (string.IsNullOrEmpty(config.RepositoryUNC))
			{
				return false;
			}
			foreach (Guid itemGuid in itemGuids)
			{
				SoftwarePackageResource resource = Item.GetItem<SoftwarePackageResource>(itemGuid);
                // An item that is not a software package resource stops the whole selection from
                // qualifying.
                if (resource == null)
                {
                    return false;
                }
                if (resource.SourceType == SoftwarePackageResource.SourceTypes.Library)
				{
					return false;
				}
			}

			return true;
		}




		#region IItemActionCallback methods
		public Guid OnItemActionCallback(Guid itemGuid, string data)
		{
			GuidCollection guids = new GuidCollection();
			guids.Add(itemGuid);
			return OnItemActionCallback(guids, data);
		}
		/// <summary>
		/// Callback data is ignored; the result only asks for the current tree node to be
		/// refreshed.
		/// </summary>
		public Guid OnItemActionCallback(GuidCollection itemGuids, string data)
		{
			return Item.RefreshCurrentTreeNode;
		}



		#endregion
	}
}
