// Stand-in for Microsoft.Win32.Security.AccessType: the Win32 generic access rights an ACE grants.
namespace Microsoft.Win32.Security
{
	public enum AccessType
	{
		GENERIC_ALL = 0x10000000
	}
}
