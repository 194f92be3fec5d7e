using System;
using Brareza.SoftwareManagement.Utilities;

namespace Brareza.SoftwareManagement.Constants
{	
	/// <summary>
	/// This is a tool that helps put in shortnames for our known installation types.
	/// </summary>
	public static class SoftwareInstallationTypes
	{
		/// <summary>
		/// Gets a guid for the Unknown Type
		/// </summary>
		public static Guid Unknown
		{
			get { return new Guid("870171E8-A8B1-4797-ADBD-5C112AD92FFA"); }
		}

		/// <summary>
		/// Gets a guid for the Self Extracting Cab type
		/// </summary>
		public static Guid SFXCab
		{
			get { return new Guid("9FA95995-FC85-4e25-9FB4-56AFAC1F7818"); }
		}

		/// <summary>
		/// Gets a guid for the Self Extracting Zip Type
		/// </summary>
		public static Guid SFXZip
		{
			get { return new Guid("28B19953-845F-4bed-A53F-C81B6840A3B5"); }
		}

		/// <summary>
		/// Gets a guid for the Exe type
		/// </summary>
		public static Guid Exe
		{
			get { return new Guid("FD9821B9-05A8-4953-BE0A-134F0C94FF2C"); }
		}

		/// <summary>
		/// Gets a guid for the Zip Type
		/// </summary>
		public static Guid Zip
		{
			get { return new Guid("E0E1B117-9369-444d-807F-1F16508F0E29"); }
		}

		/// <summary>
		/// Gets a guid for the Msi Type
		/// </summary>
		public static Guid Msi
		{
			// Guid parsing accepts the braced form, so this equals the same value written without
			// braces.
			get { return new Guid("{4075b2fe-8f05-4d48-845e-5416d6807ca0}"); }
		}
	}
}
