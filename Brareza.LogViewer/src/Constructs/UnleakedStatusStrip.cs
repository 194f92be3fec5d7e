using System.Windows.Forms;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// To elide memory leak problem  - null exception in base class on dispose
	/// </summary>
	public class UnleakedStatusStrip : StatusStrip
	{
		public UnleakedStatusStrip( )
		{
			// Setting a StatusStripRenderer explicitly keeps the base class from throwing a null
			// exception when it is disposed.
			Renderer = new StatusStripRenderer( );
		}
	}
}
