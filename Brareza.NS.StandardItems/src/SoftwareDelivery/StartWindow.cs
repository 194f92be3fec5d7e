/*
 * Window states for a starting program, numbered from 1.
 */
using System;
using System.Security.Permissions;


namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Serializable]
	public enum StartWindow
	{
		Normal = 1,
		Hidden = 2,
		Minimized = 3,
		Maximized = 4
	}
}
