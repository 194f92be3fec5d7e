/*
 * Converts four program-setting enumerations to and from display strings, with one pair of static
 * methods for each enumeration. Each formatting method returns a fixed phrase and throws
 * BrireRenException for a value outside its switch. Each parser lowercases its input before
 * comparing, so matching ignores case; it returns a default for an empty string, and that default
 * differs by enumeration, and it throws for any other unmatched text.
 */
using System;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	public class ProgramEnumUtils
	{
		public static string GetActionAfterRunString(ActionAfterRun eValue)
		{
			switch(eValue)
			{
				case ActionAfterRun.Logoff:
					return "Log off user";
				case ActionAfterRun.NoAction:
					return "No Action";
				case ActionAfterRun.Restart:
					return "Restart computer";
			}
			// Reached only for a value the switch does not list, such as an integer cast to the
			// enumeration.
			throw new BrireRenException(String.Format(
							"Unknown ActionCanRun enumeration value \"{0}\"", eValue.ToString()));

		}
		public static ActionAfterRun GetActionAfterRunEnum(string sValue)
		{
			// A null argument fails here with NullReferenceException, before the empty check; the
			// lowercased text is what any error message shows.
			sValue = sValue.ToLower();
			if(sValue.Length > 0)
			{
				// Both "Restart computer" and "program restarts computer" parse to Restart, but
				// Restart formats back only as "Restart computer".
				if(sValue.Equals("log off user"))
					return ActionAfterRun.Logoff;
				else if(sValue.Equals("no action"))
					return ActionAfterRun.NoAction;
				else if(sValue.Equals("restart computer"))
					return ActionAfterRun.Restart;
				//classic comparison
				else if(sValue.Equals("program restarts computer"))
					return ActionAfterRun.Restart;

				throw new BrireRenException(String.Format(
							"The string \"{0}\" does not match an ActionCanRun enumeration value.", sValue));
			}
			return ActionAfterRun.NoAction;
		}

		public static string GetExecutionContextString(ExecutionContext eValue)
		{
			switch(eValue)
			{
				case ExecutionContext.LoggedInAccount:
					return "User";
				case ExecutionContext.SpecifiedAccount:
					return "Run As";
				case ExecutionContext.SystemAccount:
					return "Administrator";
			}
			throw new BrireRenException(String.Format(
							"Unknown ExecutionContext enumeration value \"{0}\"", eValue.ToString()));

		}
		public static ExecutionContext GetExecutionContextEnum(string sValue)
		{
			sValue = sValue.ToLower();
			if(sValue.Length > 0)
			{
				// Any text beginning with "admin" maps to SystemAccount, so "Administrator" from
				// GetExecutionContextString and a bare "admin" both parse; for example "Run As"
				// lowercases to "run as" and matches SpecifiedAccount.
				if(sValue.Equals("user"))
					return ExecutionContext.LoggedInAccount;
				else if(sValue.Equals("run as"))
					return ExecutionContext.SpecifiedAccount;
				else if(sValue.StartsWith("admin", StringComparison.Ordinal))
					return ExecutionContext.SystemAccount;

				throw new BrireRenException(String.Format(
							"The string \"{0}\" does not match an ExecutionContext enumeration value.", sValue));
			}
			// Empty input maps to LoggedInAccount, the value that formats as "User".
			return ExecutionContext.LoggedInAccount;
		}

		public static string GetRunRestrictionString(RunRestriction eValue)
		{
			switch(eValue)
			{
				case RunRestriction.None:
					return "Whether or not a user is logged on";
				case RunRestriction.UserIsLoggedOn:
					return "Only when a user is logged on";
				case RunRestriction.UserIsNotLoggedOn:
					return "Only when no user is logged on";
			}
			throw new BrireRenException(String.Format(
							"Unknown RunRestriction enumeration value \"{0}\"", eValue.ToString()));

		}
		public static RunRestriction GetRunRestrictionEnum(string sValue)
		{
			sValue = sValue.ToLower();
			if(sValue.Length > 0)
			{
				if(sValue.Equals("whether or not a user is logged on"))
					return RunRestriction.None;
				else if(sValue.Equals("only when a user is logged on"))
					return RunRestriction.UserIsLoggedOn;
				else if(sValue.Equals("only when no user is logged on"))
					return RunRestriction.UserIsNotLoggedOn;

				throw new BrireRenException(String.Format(
							"The string \"{0}\" does not match an RunRestriction enumeration value.", sValue));
			}
			// The empty-string default here is UserIsLoggedOn, not None, although None formats as
			// the first phrase checked above.
			return RunRestriction.UserIsLoggedOn;
		}

		public static string GetStartWindowString(StartWindow eValue)
		{
			switch(eValue)
			{
				case StartWindow.Hidden:
					return "Hidden";
				case StartWindow.Maximized:
					return "Maximized";
				case StartWindow.Minimized:
					return "Minimized";
				case StartWindow.Normal:
					return "Normal";
			}
			throw new BrireRenException(String.Format(
							"Unknown StartWindow enumeration value \"{0}\"", eValue.ToString()));

		}
		public static StartWindow GetStartWindowEnum(string sValue)
		{
			sValue = sValue.ToLower();
			if(sValue.Length > 0)
			{
				// Each phrase equals the lowercased output of GetStartWindowString, so every
				// formatted value parses back to itself.
				if(sValue.Equals("hidden"))
					return StartWindow.Hidden;
				else if(sValue.Equals("maximized"))
					return StartWindow.Maximized;
				else if(sValue.Equals("minimized"))
					return StartWindow.Minimized;
				else if(sValue.Equals("normal"))
					return StartWindow.Normal;

				throw new BrireRenException(String.Format(
							"The string \"{0}\" does not match an StartWindow enumeration value.", sValue));
			}
			return StartWindow.Normal;
		}
	}
}
