using System;

namespace Brareza.SoftwareManagement.Constants
{
	/// <summary>
	/// Constants that represent privilege ID's for Software 
	/// Management Framework security privileges.
	/// </summary>
	public static class SecurityPrivilegeSMF
	{
		/// <summary>
		/// Privilege ids checked by security. Changing one removes access for anyone granted the
		/// old id.
		/// </summary>
		public static readonly Guid ManageSoftwareResource = new("570d4c77-e533-4279-a792-3fea85792028");
		public static readonly Guid ManageSoftwareLibrary = new("31792C2E-B226-4aa0-9669-14DBB0170F30");
	}
}
