/*
 * Ways to assign package servers: all, individually or by site.
 */
using System.Security.Permissions;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	public enum PkgSvrAssignmentType
	{
		All = 0,
		Individual = 1,
		Site = 2
	}
}
