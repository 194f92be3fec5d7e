using System;
using System.Security.Permissions;

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// What kind of datasource the policy is defined with.
	/// </summary>
	[Serializable()]
	public enum DataSource
	{
		/// <summary>
		/// The policy is defined by a report or by a query.
		/// </summary>
		Report,
		Query
	}
}
