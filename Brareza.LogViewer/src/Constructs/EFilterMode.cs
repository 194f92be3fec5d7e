namespace Brareza.LogViewer.Constructs{
	// Defines filter mode.
	public enum EFilterMode {
		/// <summary>
		/// Include is 0, so it is the default mode.
		/// </summary>
		Include,
		Exclude
	}

}
