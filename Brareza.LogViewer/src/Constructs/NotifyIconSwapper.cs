/*
 * Loads icons from the resource manager by name and hands them out in rotation, advancing one
 * position per Cycle(true) and wrapping to the first icon after the last. Names without an icon
 * are reported through DialogBase.ShowExternal and left out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Brareza.LogViewer.UI.Forms;

namespace  Brareza.LogViewer.Constructs
{
	public class NotifyIconSwapper
	{
		public readonly List<Icon>	Icons = new List<Icon>();

		int		_currentIndex = -1;

		public NotifyIconSwapper(params string[] names)
		{
			foreach (var v in names)
			{
				var o = Properties.Resources.ResourceManager.GetObject(v) as Icon;
				if (o != null)
				{
					Icons.Add(o);
				}
				else
				{
					DialogBase.ShowExternal("No icon found: " + v);
				}
			}
		}

		public Icon Cycle(bool next)
		{
			// After the last icon the index points past the end, so the next call restarts at
			// zero.
			if (_currentIndex < 0 || _currentIndex >= Icons.Count)
			{
				_currentIndex = 0;
			}

			if (_currentIndex >= 0 && _currentIndex < Icons.Count)
			{
				var current = Icons[_currentIndex];
				if (next)
				{
					_currentIndex++;
				}
				return current;
			}

			// Only reached when Icons is empty.
			return null;
		}
	}
}
