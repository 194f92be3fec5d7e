namespace Brareza.LogViewer.Monitoring
{
	/// <summary>
	/// Which logging severities the viewer's severity setting is written to (the options box's
	/// "Both", "SMP", "Agent" order).
	/// </summary>
	public enum ESeveritySynchronization
	{
		Both	= 0,
		Server	= 1,
		Agent	= 2
	}
}
