using System.Collections.Generic;

namespace Brareza.NS.ResourceManagement
{
	public class ResourceAssociationDataCollection : List<ResourceAssociationData>
	{
		public ResourceAssociationDataCollection()
		{
		}

		public ResourceAssociationDataCollection(IEnumerable<ResourceAssociationData> associations)
			: base(associations)
		{
		}
	}
}
