using System.Runtime.InteropServices;

namespace Brareza.Interop
{
	/// <summary>
	/// Windows Installer calls. The string buffers are filled in place by the native call.
	/// </summary>
	public static class NativeMethods
	{
		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		public static extern int MsiGetProductInfo(string product, string property, string valueBuffer, ref int length);

		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		public static extern int MsiEnumRelatedProducts(string upgradeCode, int reserved, int productIndex, string productBuffer);
	}
}
