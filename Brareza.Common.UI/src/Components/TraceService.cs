/*
 * Debug-only diagnostics for design-time code. Every public method carries Conditional("DEBUG"),
 * so calls to them are dropped from callers compiled without DEBUG; of these, only the
 * two-argument TraceMessage produces visible output.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;

namespace Brareza.Common.UI.Components
{
	/// <summary>
	/// Encapsulates a tracing service for design-time components.
	/// This class is intentionally marked internal so as not to
	/// conflict with existing TraceService classes.
	/// </summary>
	internal class TraceService
	{
		[Conditional("DEBUG")]
		public static void TraceMessage(string message)
		{
		}

		[Conditional("DEBUG")]
		public static void TraceMessage(string message, string caption)
		{
			// With a debugger attached nothing is shown, so the message box appears only when
			// running without one.
			if (Debugger.IsAttached)
				return;

			MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}

		[Conditional("DEBUG")]
		public static void TraceFormat(string format, params object[] args)
		{
		}

		[Conditional("DEBUG")]
		public static void TraceMethodEnter()
		{
			GetCallingMethod();
		}

		[Conditional("DEBUG")]
		public static void TraceMethodExit()
		{
			GetCallingMethod();
		}
		
		private static MethodBase GetCallingMethod()
		{	
			// Frame 0 is GetCallingMethod and frame 1 is the TraceMethodEnter or TraceMethodExit
			// that called it, so frame 2 is the method being traced.
			StackFrame sf = new StackFrame(2);
			return (sf != null) ? sf.GetMethod() : null;
		}
		
		/// <summary>
		/// Formats a method as "ReturnType Declaring::Name(ParamTypes)", for example "Int32
		/// Parser::Parse(String, Boolean)"; a constructor is not a MethodInfo, so it gets no return
		/// type and empty parentheses.
		/// </summary>
		private static string MethodBaseToString(MethodBase methodBase)
		{
			if (methodBase == null)
				throw new ArgumentNullException("methodBase");

			MethodInfo mb = methodBase as MethodInfo;	
			StringBuilder sb = new StringBuilder();
			
			if (mb != null)
			{
				sb.Append(mb.ReturnType.Name);
				sb.Append(' ');
			}
		
			sb.AppendFormat("{0}::{1}", methodBase.DeclaringType.Name, methodBase.Name);
			sb.Append("(");
			
			if (mb != null)
			{
				ParameterInfo[] parameterInfos = mb.GetParameters();
				
				for (int i = 0; i < parameterInfos.Length; i++)
				{
					sb.Append(parameterInfos[i].ParameterType.Name);
					
					if (i < parameterInfos.Length - 1)
						sb.Append(", ");
				}
			}
			
			sb.Append(")");

			return sb.ToString();
		}

	}
}
