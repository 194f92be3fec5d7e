using System;

namespace Brareza.NS.ResourceManagement.Database
{
	// Values for columns a row leaves out.
	public static class DefaultGetters
	{
		// Supplies nothing: the database default applies.
		public static readonly Func<object> GetNothing = () => null;
	}
}
