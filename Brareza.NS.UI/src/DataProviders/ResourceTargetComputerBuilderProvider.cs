/*
 * Resource target builder set up for computers. After the base constructor runs, both constructors
 * set the same default scope collection, one Intersect collection post-filter and Computers mode.
 * Any change to this setup has to be made in both constructors.
 */
using System;

namespace Brareza.NS.UI.DataProviders
{
	public class ResourceTargetComputerBuilderProvider : ResourceTargetBuilderProvider
	{
		#region Constructors

		/// <summary>
		/// Limits targets to computers: a default scope collection plus an Intersect post-filter made
		/// of two fixed collection GUIDs.
		/// </summary>
		public ResourceTargetComputerBuilderProvider() : base()
		{
			DefaultScopeCollectionGuid = new Guid("91c68fcb-1822-E793-b59c-2684E99A64CD");
			PostFilters.Add( new ResourceTargetBuilderPostFilter.ResourceCollectionPostFilter(
				new Guid("eb3a1a12-e1c7-4431-b060-f0333e4e488c"),
				Targeting.ResourceTargetOperation.Intersect,
				new Guid("EDB9C0CF-1EE9-4ba2-BC47-5BDF23AD5B05") )
							 );
			Mode = WebControls.ResourceTargetBuilderMode.Computers;
		}

		/// <summary>
		/// Applies the same setup as the parameterless constructor, after the base has received the
		/// item guid.
		/// </summary>
		public ResourceTargetComputerBuilderProvider(Guid itemGuid) : base(itemGuid)
		{
			DefaultScopeCollectionGuid = new Guid("91c68fcb-1822-E793-b59c-2684E99A64CD");
			PostFilters.Add( new ResourceTargetBuilderPostFilter.ResourceCollectionPostFilter(
				new Guid("eb3a1a12-e1c7-4431-b060-f0333e4e488c"),
				Targeting.ResourceTargetOperation.Intersect,
				new Guid("EDB9C0CF-1EE9-4ba2-BC47-5BDF23AD5B05") )
				);
			Mode = WebControls.ResourceTargetBuilderMode.Computers;
		}

		#endregion
	}
}
