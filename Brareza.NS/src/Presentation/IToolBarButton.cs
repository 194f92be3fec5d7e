using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Presentation
{
	/// <summary>
	/// Summary description for IToolBarButton.
	/// </summary>
	[Guid("7E9A5D0B-3C2C-4ce2-84FB-0350B8A03701")]
	public interface IToolBarButton
	{
		/// <summary>
		/// Lets a view turn its toolbar button on or off.
		/// </summary>
		bool Enabled { get; set;}
	}
}
