using System.Web.UI.HtmlControls;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// The iframe element the preview picker renders: Mono's System.Web has no HtmlIframe (a .NET 4.5
	/// control), and a field of a type it cannot resolve stops every type of the assembly from loading.
	/// </summary>
	internal class HtmlIframe : HtmlGenericControl
	{
		public HtmlIframe() : base( "iframe" )
		{
		}

		public string Src
		{
			get { return Attributes["src"]; }
			set { Attributes["src"] = value; }
		}
	}
}
