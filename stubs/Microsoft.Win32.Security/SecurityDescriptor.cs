// Stand-in for Microsoft.Win32.Security.SecurityDescriptor: a security descriptor holding a DACL.
using System.Security.AccessControl;

namespace Microsoft.Win32.Security
{
	public class SecurityDescriptor
	{
		private Dacl dacl;

		public Dacl Dacl
		{
			get { return dacl; }
			set { dacl = value; }
		}

		/// <summary>Self-relative binary form, as Win32 calls take it.</summary>
		internal byte[] GetBinaryForm ()
		{
			ControlFlags flags = ControlFlags.SelfRelative;
			if ( dacl != null )
				flags |= ControlFlags.DiscretionaryAclPresent;
			RawSecurityDescriptor descriptor = new RawSecurityDescriptor( flags, null, null, null, dacl == null ? null : dacl.Acl );
			byte[] binary = new byte[descriptor.BinaryLength];
			descriptor.GetBinaryForm( binary, 0 );
			return binary;
		}
	}
}
