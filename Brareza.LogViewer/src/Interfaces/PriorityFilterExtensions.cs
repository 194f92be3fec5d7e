namespace Brareza.LogViewer.Interfaces
{
	public static class PriorityFilterExtensions
	{
		/// <summary>Adds the Debug bit (captured debug output) when debug is on, else drops it.</summary>
		public static PriorityFilter WithDebug(this PriorityFilter f, bool debug)
		{
			return debug ? f | PriorityFilter.Debug : f.AllButDebug();
		}

		public static PriorityFilter AllButDebug(this PriorityFilter f)
		{
			return f & ~PriorityFilter.Debug;
		}
	}
}
