/*
 * Holds fixed Guid identifiers in static readonly fields, public ones for use outside the assembly
 * and internal ones only within it; reading them needs no instance.
 */
using System;

namespace Brareza.TaskManagement.Constants
{
	public class Guids
	{
		public Guids()
		{
		}

		/// <summary>This is the Guid of the product.</summary>
		public static readonly Guid Product = new Guid(0x9f9a80fc, 0x2d71, 0x4b08, 0xa1, 0xad, 0xfb, 0x14, 0x6b, 0x4a, 0xf2, 0xc6);
		/// <summary>
		/// These values are built from integer parts, while the ones below are parsed from strings;
		/// each is set once when the type initializes.
		/// </summary>
		public static readonly Guid ProductInstall = new Guid(0x1a2609e6, 0x5b08, 0x473a, 0x94, 0xaa, 0x4d, 0x60, 0x70, 0x4b, 0x18, 0xc0);
		public static readonly Guid MsiProductCode = new Guid(0x99d11764, 0x7e28, 0x4795, 0x8b, 0x3a, 0x97, 0x17, 0x92, 0x63, 0x0a, 0x16);
		public static readonly Guid TaskServerTasksProduct = new Guid("D1341AA4-95D3-4335-AD2F-A7F3389783B6");
		internal static readonly Guid ClientTaskResourcesDc = new Guid("{cefaab8c-4d8e-4ade-81a2-cb6d6aebd293}");
		internal static readonly Guid ClientTaskServersDc = new Guid("{b68b9966-f19c-4a70-999d-7e7d95a2757a}");
		internal static readonly Guid AeXACIdentificationDataClass = new Guid("{C74002B6-C7B9-47BB-A5D6-3031AF73BB8D}");
	}
}
