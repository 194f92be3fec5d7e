using System;

namespace Brareza.Resource.Utilities
{
	/// <summary>
	/// The console pages that edit resource configuration items.
	/// </summary>
	public static class EditUrlItem
	{
		public enum WhichEditPage
		{
			ResourceAssociation
		}

		/// <summary>
		/// The edit page of the kind of item; named like its summary page
		/// (ResourceAssociationTypeSummary.aspx).
		/// </summary>
		public static string GetEditUrl(WhichEditPage page)
		{
			switch (page)
			{
				case WhichEditPage.ResourceAssociation:
					return "/Brareza/Resource/ResourceAssociationTypeEdit.aspx";
				default:
					throw new ArgumentOutOfRangeException("page");
			}
		}
	}
}
