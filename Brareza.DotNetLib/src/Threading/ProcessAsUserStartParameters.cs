using System.Security;
using System.Text;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// What ProcessAsUser starts and under which account. An empty UserName runs it under the caller's token.
	/// </summary>
	internal class ProcessAsUserStartParameters
	{
		internal string FileName { get; set; }
		internal string CommandLine { get; set; }

		internal string UserName { get; set; }
		internal string Domain { get; set; }
		internal SecureString Password { get; set; }

		internal bool CreateNoWindow { get; set; }
		internal NativeMethods.ShowWindowStyle ShowWindowStyle { get; set; }

		internal bool RedirectStandardOutput { get; set; }
		internal bool RedirectStandardError { get; set; }
		internal Encoding StandardOutputEncoding { get; set; }
		internal Encoding StandardErrorEncoding { get; set; }

		public override string ToString()
		{
			return "FileName=" + FileName + "; CommandLine=" + CommandLine + "; User=" + Domain + "\\" + UserName;
		}
	}
}
