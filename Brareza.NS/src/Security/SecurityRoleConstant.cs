using System;

namespace Brareza.NS.Security
{
	// Identifiers of the built-in roles and of the well-known trustees that stand for everyone and for authenticated users.
	public static class SecurityRoleConstant
	{
		public static readonly Guid BrarezaAdministratorsGuid = new Guid( "28ee03a8-2ea5-4056-8013-5ea83758e81b" );
		public static readonly Guid EveryoneGuid = new Guid( "89dd0ab3-f40e-4239-8073-f15d07181a2d" );
		public static readonly Guid NtAuthorityAuthenticatedUsersGuid = new Guid( "40ca107f-b883-49b4-bfad-2110deba0dc4" );
	}
}
