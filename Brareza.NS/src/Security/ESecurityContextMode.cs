/*
 * Bit flags for security context setup, plus named combinations.
 */
namespace Brareza.NS.Security
{
	using System;

	#region enum ESecurityContextMode

	/// <summary>
	/// Summary description for ESecurityContextMode.
	/// </summary>
	[Flags]
	public enum ESecurityContextMode
	{
		None			= 0x00,
		DatabaseContext	= 0x01,
		CultureContext	= 0x02,
		SecurityContext	= 0x04,
		AppIdentity		= 0x08,
		UserRequired	= 0x10,
		AdminRequired	= 0x20,
		TestEnabled		= 0x40,
		EnsureSecurityContext = 0x80,

		/// <summary>
		/// Distinct single bits, so the sum equals their OR: 0x01+0x02+0x04+0x10+0x40 = 0x57.
		/// </summary>
		ServiceCall		= DatabaseContext + CultureContext + SecurityContext + UserRequired + TestEnabled,
		AdminServiceCall = ServiceCall + AdminRequired,
		/// <summary>
		/// 0x0d is 0x01|0x04|0x08: DatabaseContext, SecurityContext and AppIdentity.
		/// </summary>
		CoreThread		= 0x0d
	}

	#endregion
}
