/*
 * Maps an item to the name, description, page URL and icon URL of a scheduled item by reading them
 * straight off the item. The two URL getters never return null: they give an empty string when the
 * item lacks IItemPresentation or when that interface returns null.
 */
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.Calendar.Importing
{
	internal class BasicScheduledItemPropertyGetter : IScheduledItemPropertyGetter
	{
		public string GetName( IItem sourceItem )
		{
			return sourceItem.Name;
		}

		public string GetDescription( IItem sourceItem )
		{
			return sourceItem.Description;
		}

		public string GetPresentationPageUrl( IItem sourceItem )
		{
			if ( sourceItem is IItemPresentation )
			{
				IItemPresentation sourceItemPresentation = (IItemPresentation)sourceItem;
				string url = sourceItemPresentation.GetUrl(new System.Collections.Hashtable());
				if ( url == null ) url = string.Empty;
				return url;
			}
			else
			{
				return string.Empty;
			}
		}


		public string GetIconUrl( IItem sourceItem )
		{
			if ( sourceItem is IItemPresentation )
			{
				IItemPresentation sourceItemPresentation = (IItemPresentation)sourceItem;
				string url = sourceItemPresentation.GetTreeNodeImage( TreeNodeImage.Default );
				if ( url == null ) url = string.Empty;
				return url;
			}
			else
			{
				return string.Empty;
			}
		}

	}
}
