/*
 * Declares an update message that carries a force flag and a creation time.
 */
using System;

namespace Brareza.NS.StandardItems.Collection
{
	public interface ICollectionUpdateMessage
	{
		bool ForceUpdate
		{
			get;
			set;
		}

		DateTime CreatedDate
		{
			get;
			set;
		}
	}
}
