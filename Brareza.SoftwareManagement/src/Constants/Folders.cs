/*
 * Folder and folder class Guids for the software management tree, each exposed as a static
 * property.
 */
using System;

namespace Brareza.SoftwareManagement.Constants
{
	public static class Folders
	{ 
		/// <summary>
		/// Each getter parses its literal and returns a new Guid on every read; the values are
		/// equal across reads, so callers may compare or cache them.
		/// </summary>
		public static Guid SoftwareManagementFolderClass 
		{
			get { return new Guid("46c60fb1-9aab-41c7-83aa-f46a0ddc64df"); }
		}
		public static Guid SoftwareProductFolderClass
		{
			get {return new Guid("6641C29F-9099-424c-8B9A-8FFE2090E774");}
		}
		public static Guid DeviceDriverSoftware
		{
			get{ return new Guid("947D456E-016E-46d9-B105-C569827287BF");}
		}
		public static Guid DeviceDriverSoftwareRelease
		{
			get{ return new Guid("7287b64c-9392-4a9d-84be-dc76224becbd");}
		}
		public static Guid AllSoftwareFolderGuid
		{
			get{ return new Guid("da38eb36-122d-4961-8d94-0311f831280c");}
		}
		public static Guid UnassignedTypeSoftwareFolderGuid
		{
			get{ return new Guid("c6e040ff-a6ba-4bc7-bc7e-a99f2e984d0b");}
		}
		public static Guid SoftwareManagementFilterFolderGuid
		{
			get { return new Guid("406539EC-337D-4763-8E66-659F48559F15"); }
		}
	}
}
