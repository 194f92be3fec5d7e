using System;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Base of the items managed from the console (settings, schedules, tasks, rules); they hold their state as item XML.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.Guid("6D4A3C13-2C8E-4E42-9A3D-1F5C0E2B7A61")]
	public class ManagementItem : Item
	{
	}
}
