/*
 * Builds a bracketed PID label for a ProcessAsUser and defines event args that carry one received
 * line of output text.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;
using System.Security;

namespace Brareza.DotNetLib.Threading
{
	internal static class ProcessAsUserExtensions
	{
		public static string NamePID(this ProcessAsUser me)
		{
			if (me == null) return "[PID=]";
			// A negative PID concatenates null, giving "[PID=]" just like a null instance; PID 42
			// gives "[PID=42]", formatted in invariant culture.
			return "[PID=" + (me.PID >= 0 ? me.PID.ToString(CultureInfo.InvariantCulture) : null) + "]";
		}
	}
	internal class ProcessAsUserOutputDataReceivedEventArgs : EventArgs
	{
		internal readonly string _data;
		internal ProcessAsUserOutputDataReceivedEventArgs(string data)
		{
			_data = data;
		}

		internal string Data
		{
			get { return _data; }
		}
	}
}
