// Stand-in for Microsoft.Win32.Security.SecurityAttributes: the managed side of a Win32 SECURITY_ATTRIBUTES.
namespace Microsoft.Win32.Security
{
	public class SecurityAttributes
	{
		private SecurityDescriptor securityDescriptor;

		public SecurityDescriptor SecurityDescriptor
		{
			get { return securityDescriptor; }
			set { securityDescriptor = value; }
		}
	}
}
