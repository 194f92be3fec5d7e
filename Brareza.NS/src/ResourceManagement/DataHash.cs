/*
 * Serializable value pairing a resource Guid and a data class Guid with a hash string.
 */
using System;

namespace Brareza.NS.ResourceManagement
{
	[Serializable]
	public struct DataHash
	{
		public Guid ResourceGuid;
		public Guid DataClassGuid;
		public string HashString;
	}
}
