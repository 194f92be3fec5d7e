namespace Brareza.SV.Engine
{
	public partial class Constants
	{
		/// <summary>
		/// Manufacturer names (as shown in the UK English portal) that have an image of their own.
		/// </summary>
		public class ManufacturersUkNames
		{
			private ManufacturersUkNames(){}

			public const string Windows = "Windows";
			public const string Microsoft = "Microsoft";
			public const string Linux = "Linux";
			public const string AutodeskAVDiag = "Autodesk";
			public const string AdobeAcrobat = "Adobe";
			public const string McAfeeVirusScan = "McAfee";
		}
	}
}
