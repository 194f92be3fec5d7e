using System;

using Brareza.NS.DataAccessLayer;

namespace Brareza.Resource.DataAccessLayer
{
	/// <summary>
	/// Stored procedures that tell whether a resource is a (managed) computer; each returns a count.
	/// </summary>
	public abstract class ComputerResourceDal : DataAccessLayer<ComputerResourceDal>
	{
		public abstract int spIsComputerResource1(Guid resourceGuid);

		public abstract int spIsManagedComputerResource1(Guid resourceGuid);
	}
}
