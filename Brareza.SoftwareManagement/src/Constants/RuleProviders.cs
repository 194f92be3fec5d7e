/*
 * Exposes one rule provider Guid, rebuilt from its literal on each read.
 */
using System;

namespace Brareza.SoftwareManagement.Constants
{
	public static class RuleProviders
	{
		public static Guid StandardProvider
		{
			get {return new Guid("46163771-C5D9-4B45-99D1-C0DA862A63CD");}
		}
	}
}
