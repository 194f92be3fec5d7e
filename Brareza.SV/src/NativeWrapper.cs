using System;
using System.IO;

namespace Brareza.SV
{
	/// <summary>
	/// File system helpers the package pages use: a drive's type and clearing the hidden attribute of a package folder.
	/// </summary>
	public class NativeWrapper
	{
		private NativeWrapper(){}

		public enum DriveType
		{
			Unknown = 0,
			NoRootDirectory = 1,
			Removable = 2,
			Fixed = 3,
			Remote = 4,
			CDRom = 5,
			RamDisk = 6
		}

		/// <summary>
		/// The DriveType of the drive whose root is given; a root that names no drive is NoRootDirectory.
		/// </summary>
		public static int GetDriveType(string rootPath)
		{
			try
			{
				return (int)new DriveInfo(rootPath).DriveType;
			}
			catch (ArgumentException)
			{
				return (int)DriveType.NoRootDirectory;
			}
		}

		/// <summary>
		/// Clears the hidden attribute of the folder and of every folder and file below it.
		/// </summary>
		public static void UnHiddenFolderFile(string folderPath)
		{
			DirectoryInfo folder = new DirectoryInfo(folderPath);
			folder.Attributes &= ~FileAttributes.Hidden;
			foreach (FileSystemInfo entry in folder.GetFileSystemInfos("*", SearchOption.AllDirectories))
				entry.Attributes &= ~FileAttributes.Hidden;
		}
	}
}
