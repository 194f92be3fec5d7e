/*
 * Names two scopes, machine or user, with values 1 and 2, so a default DpapiStore of zero matches
 * neither.
 */
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;

namespace Brareza.Diagnostics.Support
{
	public enum DpapiStore
	{
		MachineStore = 1,
		UserStore = 2
	}
}
