// Keep using deprecated apis incase we ever go back to supporting 
// net4.0 scc, visual studio was refusing to compile the obsolete
// tags when specifying the targeted framework to version 4.0
#pragma warning disable 618

using System;
using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Attributes;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Brareza.TaskManagement.UI.ParamControls
{
	/// <summary>
	/// Displays a task's text output as HTML-encoded literal text, with line breaks turned into
	/// &lt;br&gt;.
	/// </summary>
	[Guid("388eb123-454c-4e18-8550-27b9cc23756b")]
	public class TextPresentationWebCtrl : Literal, ITaskPropertyDisplayCtrl
	{
		public TextPresentationWebCtrl()
		{
		}

		public void Initialize(Attribute parameterAttribute, string propertyName, ITaskExecutionInstance instance)
		{
            // The cast requires OutputPropertyValues to be a Dictionary<string, Object>. A missing
            // key throws KeyNotFoundException and a null value throws on ToString.
            string s = ((Dictionary<string, Object>)instance.OutputPropertyValues)[propertyName].ToString();

 			//The default text ctrl performs this same processing
			s = s.Replace("&","&amp;");
			// "&" is replaced first so that the entities added below are not encoded a second
			// time.
			s = s.Replace("<", "&lt;");
			s = s.Replace(">", "&gt;");
			s = s.Replace("\"","&quot;");
			// "\r\n" is handled before the single characters, so a Windows newline gives one <br>
			// instead of two.
			s = s.Replace("\r\n","<br>");
			s = s.Replace("\n","<br>");
			s = s.Replace("\r","<br>");
			
			//Eliminate any leading breaks
			while(s.StartsWith("<br>"))
			{
				// 4 is the length of "<br>".
				s = s.Substring(4);
			}

			Text = s;
		}

		public bool ShouldDisplay
        {
			get
			{
				// Output that is empty, or held only line breaks, is not displayed.
				return	0 != Text.Length;
			}
		}
	}
}
