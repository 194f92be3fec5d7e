/*
 * Holds string constants shared across the solution: reference hints stored in ItemReference.Hint,
 * which ProgramItemEx matches when it copies application links, and two wizard page URLs. The URLs
 * are static fields, so PathService.GetSVVirtualDir is called once, when the class is first used.
 */
using Brareza.SV.Utilities;



namespace Brareza.SV.Constants
{
	public class Constants {

		public const string hintPackageContainsProgram				= "packagecontainsprogram";
		public const string hintApplicationInstalledByProgram		= "applicationinstalledbyprogram";
		public const string hintApplicationUninstalledByProgram		= "applicationuninstalledbyprogram";
		public const string hintSVTaskUsersPackage					= "swdadvertisement uses swdprogram";
		public const string hintCollectionForResource				= "collectionforresource";
		public const string hintSWDItemUsesPowerManagerSchedulerItem = "swditem uses powermanagerscheduler item";

		public static string strSimpleWiz = string.Format("{0}/Wizard/wizSVContainer.aspx?SVWizardMode=1", PathService.GetSVVirtualDir());
		public static string strAdvancedWiz = string.Format("{0}/Wizard/wizSVContainer.aspx?SVWizardMode=2", PathService.GetSVVirtualDir());
	}
}
