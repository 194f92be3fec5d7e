/*
 * Declares a program within a package. It holds the command line and working directory, size and
 * time limits, the account and window it runs with, the action after it runs, when it may run,
 * platform limits, restart behavior, and success and failure codes.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.Common;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Guid("CB67076F-1713-4cc7-947D-6663C301AC38")]
	public interface IProgram
	{
		Guid PackageGuid { get; set; }
		string CommandLine { get; set; }
		string WorkingDirectory { get; set; }
		int Size { get; set; }
		int Duration { get; set; }
		int TerminateAfter { get; set; }
		bool IsInteractive { get; set; }
		ExecutionContext ExecutionContext { get; set; }
		string UserName { get; set; }
		string UserDomain { get; set; }
		string UserPassword { get; set; }
		StartWindow StartWindow { get; set; }
		ActionAfterRun ActionAfterRun { get; set; }
		RunRestriction ProgramCanRun { get; set; }
		int MinimumConnectionSpeed { get; set; }
		bool AllowAnyPlatform { get; set; }
		/// <summary>
		/// SupportedPlatforms has only a getter, and AllowAnyPlatform is a separate flag.
		/// </summary>
		IntCollection SupportedPlatforms { get; }
		bool ForceRestart { get; set; }
		int MaximumRestartDeferal { get; set; }
		string OriginatorType { get; }
		int OriginatorID { get; }
		string SuccessCodes { get; set; }
		string FailureCodes { get; set; }
		bool RunOnceForEachLoggedOnUser { get; set; }
	}
}
