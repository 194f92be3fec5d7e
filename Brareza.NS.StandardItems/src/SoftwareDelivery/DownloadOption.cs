/*
 * Download choices are never, always or conditional, numbered from 1.
 */
using System;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Serializable]
	public enum DownloadOption
	{
		Never=1,
		Always=2,
		Conditional=3
	}
}
