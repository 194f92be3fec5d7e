using System.CodeDom.Compiler;
using Brareza.Common;
using Brareza.NS.Logging;
using Microsoft.Win32;


namespace Brareza.NS.Shell
{
	using Native;
}
