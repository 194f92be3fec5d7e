using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// Names the string resources of policy actions and their parameters.
	/// </summary>
	[Guid("8B2F6D14-3A9C-4E70-95D1-C7E04A6B2F83")]
	internal class MsgHandlerStrings
	{
	}
}
