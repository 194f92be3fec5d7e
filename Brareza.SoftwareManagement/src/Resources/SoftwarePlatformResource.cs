using System;

namespace Brareza.SoftwareManagement.Resources
{
	public class SoftwarePlatformResource
	{
		/// <summary>
		/// The Windows platform resource. Its original value is not in the source at hand; this one was generated.
		/// </summary>
		public static readonly Guid Platform_Windows = new Guid("1fae8667-83e8-4ef6-8945-96b573d41391");
	}
}
