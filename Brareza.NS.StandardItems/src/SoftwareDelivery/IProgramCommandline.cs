/*
 * Declares a program command line made of an executable name, option GUIDs and a hashtable of
 * option parameters.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.Common;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Guid("661EE2D3-1A5A-4435-92EB-FC1AE4C7F431")]
	public interface IProgramCommandline
	{
		string ExecutableName { get; set; }
		GuidCollection CommandlineOptions { get; set; }
		Hashtable CommandlineOptionParameters { get; set; }
	}
}
