using System.DirectoryServices;

namespace Brareza.NS.Utilities
{
	// The product's web virtual directories under the Brareza application of the default IIS web site (IIS ADSI).
	public static class IISUtils
	{
		private const string BrarezaWebPath = "IIS://localhost/W3SVC/1/Root/Brareza";
		private const string VirtualDirectoryClass = "IIsWebVirtualDir";

		// Creates the virtual directory over the physical path; anonymous access as asked.
		public static DirectoryEntry CreateBrarezaWebVirtualDirectory(string name, string path, bool anonymous)
		{
			using (DirectoryEntry root = new DirectoryEntry(BrarezaWebPath))
			{
				DirectoryEntry directory = root.Children.Add(name, VirtualDirectoryClass);
				directory.Properties["Path"].Value = path;
				directory.Properties["AuthAnonymous"].Value = anonymous;
				directory.CommitChanges();
				return directory;
			}
		}

		// Deletes the virtual directory; returns the Brareza application entry it was removed from, or null when there was none.
		public static DirectoryEntry DeleteBrarezaWebVirtualDirectory(string name)
		{
			DirectoryEntry root = new DirectoryEntry(BrarezaWebPath);
			foreach (DirectoryEntry child in root.Children)
			{
				if (child.SchemaClassName == VirtualDirectoryClass && string.Equals(child.Name, name, System.StringComparison.OrdinalIgnoreCase))
				{
					root.Children.Remove(child);
					root.CommitChanges();
					return root;
				}
			}
			root.Close();
			return null;
		}
	}
}
