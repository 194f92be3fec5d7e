/*
 * Keeps toolbar buttons in insertion order in an ArrayList, exposing indexed reads, a count, and
 * enumeration through a ToolBarButtonEnumerator built over this collection.
 */
using System;
using System.Collections;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// The buttons of a toolbar, in order.
	/// </summary>
	[Serializable]
	public class ToolBarButtonCollection : IEnumerable
	{
		private readonly ArrayList m_buttons = new ArrayList();

		/// <summary>
		/// Returns the new button's zero-based index; duplicates and null are accepted.
		/// </summary>
		public int Add(ToolBarButton button)
		{
			return m_buttons.Add(button);
		}

		public ToolBarButton this[int index]
		{
			get { return (ToolBarButton)m_buttons[index]; }
		}

		public int Count
		{
			get { return m_buttons.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return new ToolBarButtonEnumerator(this);
		}
	}
}
