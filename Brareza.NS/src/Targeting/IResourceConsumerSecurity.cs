using System;

using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Targeting
{
	/// <summary>
	/// Summary description for IResourceConsumerSecurity.
	/// </summary>
	public interface IResourceConsumerSecurity : IScopeConsumer, IItem
	{
		/// <summary>
		/// The guids are kept in a set, so each one appears at most once.
		/// </summary>
		ISet<Guid>	RequiredPermissions	{ get; }
	}
}
