using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Brareza.Database.DataAccessLayer
{
	/// <summary>
	/// Summary description for DataAccessLayerProcGenerator.
	/// </summary>
	public static class ProcGenerator
	{
		public static ParameterList GetParams(string sql)
		{
			ParameterList plist = new ParameterList();

			// A parameter is '@' followed by every character up to whitespace, ')', ',' or '^'.
			// For example, "@id," gives "@id".
			string sPattern = @"@[^\s^\)^,]+";
			Regex r = new Regex(sPattern);
			System.Collections.Generic.Dictionary<string, string> pnames = new Dictionary<string, string>();

			// Names declared as local variables in the body are not parameters.
			foreach (Match d in Regex.Matches(sql, @"\bdeclare\s+(@[^\s^\)^,]+)", RegexOptions.IgnoreCase))
			{
				pnames[d.Groups[1].Value] = "";
			}

			foreach (Match m in r.Matches(sql))
			{
				// Each name is listed only once, on its first appearance, even if the SQL uses it
				// several times. Matching is case-sensitive.
				// System functions such as @@rowcount are not parameters.
				if (!m.Value.StartsWith("@@") && !(pnames.ContainsKey(m.Value)))
				{
					pnames[m.Value] = "";
					// Every parameter found is typed as string. There is nothing in the SQL text
					// that gives its real type.
					plist.Add(new Parameter(m.Value.Substring(1), typeof(string)));
				}
			}
			return plist;
		}

		public static string Generate(string sql, string procName, ParameterList paramList)
		{
			if (paramList == null)
			{
				throw new ArgumentNullException("paramList", "Parameter list must not be null.");
			}

			string procText =
				"if \t(object_id('dbo.{0}') is not null) and \r\n" +
				"\t(objectproperty(object_id('dbo.{0}'), 'IsProcedure') = 1)\r\n" +
				"\t\tdrop proc dbo.{0}\r\n" +
				"go \r\n" +
				"\r\n" +
				"/******************************************************************************\r\n" +
				"Created: {1}\r\n" +
				"\r\n" +
				"Changes: \r\n" +
				"\r\n" +
				"Description: \r\n" +
				"*******************************************************************************/ \r\n" +
				"\r\n" +
				"\r\n" +
				"create proc [dbo].{0}\r\n" +
				"\r\n" +
				"{3}\r\n" +
				"\r\n" +
				"as \r\n" +
				"\r\n" +
				"{2}\r\n" +
				"\r\n";

			// The placeholders are 0 for the procedure name, 1 for the creation time, 2 for the
			// body and 3 for the parameter list. The drop-then-create script can therefore be run
			// again.
			procText = String.Format(procText, procName, DateTime.Now, sql, paramList.ToTsqlParams());

			return procText;
		}
	}
}
