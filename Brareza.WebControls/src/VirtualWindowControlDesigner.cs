/*
 * Declares a designer that adds nothing and takes all design-time behavior from
 * ContainerControlDesigner.
 */
using System.Web;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;

namespace Brareza.WebControls
{
	internal class VirtualWindowControlDesigner : ContainerControlDesigner
	{
		/// <summary>
		/// Just calls the base constructor.
		/// </summary>
		public VirtualWindowControlDesigner()
			: base()
		{
		}
	}
}
