/*
 * Lock kinds for entering a view lock; the values start at one, so zero is not a valid mode.
 */
namespace Brareza.LogViewer.Framework{
	public enum LockMode{
		Read		= 1,
		Write		= 2,
		Upgradable	= 3
	}
}
