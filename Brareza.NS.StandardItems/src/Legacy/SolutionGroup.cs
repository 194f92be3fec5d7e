using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.Legacy
{
	/// <summary>
	/// Implements a folder for solutions.
	/// </summary>
	[Guid("F046112C-3FC2-45b9-B972-AF4C84EE4813")]
	public class SolutionGroup : Folder
	{
	} // class SolutionGroup
} // Brareza.NS.StandardItems.Legacy
