using System;

namespace Brareza.NS.Threading
{
	/// <summary>
	/// Interface contract for items capable of determining where or not a replicated item should be loaded.
	/// </summary>
	public interface IReplicationThread
	{
		/// <summary>
		/// Takes the guid of the replicated item being checked.
		/// </summary>
		bool	IsNotDependentItem( System.Guid item );
		bool	OverrideDependentItems	{get;}
		bool    IsRelocateItem( System.Guid item );
        bool    IsSecurityOnlyItem(System.Guid item);
	}
}
