/*
 * Software type classification Guids, one for each category, exposed as static properties whose
 * lower-camel names callers must use as written.
 */
using System;

namespace Brareza.SoftwareManagement.Constants
{
	public static class SoftwareTypes
	{
		/// <summary>
		/// Each getter constructs a new Guid from its literal on every call; repeated reads compare
		/// equal because Guid compares by value.
		/// </summary>
		public static Guid operatingSystem
		{
			get { return new Guid("64A200C2-BEDD-4f59-806E-30C276339702");}
		}
		/// <summary>
		/// unclassified has its own Guid distinct from Guid.Empty.
		/// </summary>
		public static Guid unclassified
		{
			get { return new Guid("934FB941-0F14-476d-96E0-28537B272EF3"); }
		}
		public static Guid desktopApplication
		{
			get { return new Guid("07111553-4D13-4f77-B058-8FBC86F6D56A");}
		}
		public static Guid serverApplication
		{
			get { return new Guid("951B994A-7A6A-4dd2-B11F-C789D481AE71");}
		}
		public static Guid driver
		{
			get { return new Guid("3C7E07B3-E721-491a-B9A3-5667BCE8A3F8");}
		}
		public static Guid operatingSystemApplication
		{
			get { return new Guid("4a1f9a2c-fe1c-4a4b-b99d-6cf55a02f548");}
		}
		public static Guid operatingSystemComponent
		{
			get { return new Guid("740bcffc-56dc-4674-a06a-b477f4bec33d");}
		}
		public static Guid softwareDevelopment
		{
			get { return new Guid("493b9d5b-72be-4c8a-93f0-b09d5442bc2c");}
		}
		public static Guid utility
		{
			get { return new Guid("3d3132fc-0876-4526-a2fd-4a77decdf261");}
		}
	}

}
