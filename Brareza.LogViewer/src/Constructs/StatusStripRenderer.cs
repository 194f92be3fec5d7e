using System.Windows.Forms;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>The professional look used by the viewer's status strips.</summary>
	public class StatusStripRenderer : ToolStripProfessionalRenderer
	{
		public StatusStripRenderer()
		{
			RoundedEdges = false;
		}
	}
}
