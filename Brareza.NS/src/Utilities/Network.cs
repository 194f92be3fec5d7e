using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Network (UNC) connections through the Windows networking API; results are its error codes (0 is success).
	/// </summary>
	public static class Network
	{
		private const int RESOURCETYPE_DISK = 1;
		private const int CONNECT_UPDATE_PROFILE = 1;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private class NETRESOURCE
		{
			public int dwScope;
			public int dwType;
			public int dwDisplayType;
			public int dwUsage;
			public string lpLocalName;
			public string lpRemoteName;
			public string lpComment;
			public string lpProvider;
		}

		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetCancelConnection2(string name, int flags, bool force);

		public static long AddConnection(string unc, string localResource, string user, string password)
		{
			var resource = new NETRESOURCE { dwType = RESOURCETYPE_DISK, lpLocalName = localResource, lpRemoteName = unc };
			return WNetAddConnection2(resource, password, user, 0);
		}

		public static long AddConnection(string unc, string user, string password)
		{
			return AddConnection(unc, null, user, password);
		}

		public static long RemoveConnection(string unc, bool updateProfile, bool force)
		{
			return WNetCancelConnection2(unc, updateProfile ? CONNECT_UPDATE_PROFILE : 0, force);
		}

		public static long RemoveConnection(string unc)
		{
			return RemoveConnection(unc, false, true);
		}
	}
}
