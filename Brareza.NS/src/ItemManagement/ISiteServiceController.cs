using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.ItemManagement
{
	using Brareza.Common.Collections.Generic;
	/// <summary>
	/// Created in sample collection of PS to give
	/// some sugar on context menu actions
	/// </summary>
	[Guid ( "C81044A0-EC5A-4396-98B4-01FB2A335EC7" )]
	public interface ISiteServiceController : IItem
	{
		/// <exclude />
		Guid SiteServiceResourceTypeId { get; }

		/// <exclude />
		IList<Guid> GetPotentialSiteServiceComputers ();

		/// <exclude />
		ISet<Guid> CheckSiteServicesActive ( IEnumerable<Guid> services );
	}
}
