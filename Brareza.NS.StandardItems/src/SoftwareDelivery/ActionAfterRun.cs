/*
 * Lists what happens after a program runs, numbered from 1.
 */
using System;
using System.Security.Permissions;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Serializable]
	public enum ActionAfterRun
	{
		NoAction=1,
		Restart=2,
		Logoff=3
	}
}
