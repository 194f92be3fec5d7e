/*
 * Packs a directory into a cabinet file or unpacks one by running cabarc.exe from the
 * installation's bin folder. Both public methods check their arguments, prepare the target
 * location, build the argument string and pass it to RunCabArc. RunCabArc starts the process in
 * the given working directory and waits for it to exit.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// This class is used to wrap the cabarc utility functionality.
	/// </summary>
	[Obsolete("This class appears to be unused externally. It will be removed.")]
	public static class CabUtils
	{
		public static void GenerateCab(string path, string destCabFile)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			if (destCabFile == null)
			{
				throw new ArgumentNullException("destCabFile");
			}

			DirectoryInfo diInput = new DirectoryInfo(path);
			if (diInput.Exists == false)
			{
				throw new DirectoryNotFoundException(
					string.Format("Cannot generate cab because path \"{0}\" doesn't exist", path));
			}

			FileInfo fioutput = new FileInfo(destCabFile);
			// Creates the destination's parent directory, then deletes any existing file so a new
			// cabinet is written; FileInfo.Delete does nothing when the file is absent.
			fioutput.Directory.Create();
			fioutput.Delete();
			// The * wildcard is resolved against the working directory, which RunCabArc sets to
			// path, so the cabinet takes its contents from that directory.
			string commandArgs = string.Format(
				" -r -p n \"{0}\" *",
				destCabFile
				);
			RunCabArc(commandArgs, path);
		}


		public static void ExtractCab(string cabFile, string outputPath)
		{
			if (cabFile == null)
			{
				throw new ArgumentNullException("cabFile");
			}
			if (outputPath == null)
			{
				throw new ArgumentNullException("outputPath");
			}

			if (File.Exists(cabFile) == false)
			{
				throw new FileNotFoundException(
					string.Format("Cannot extract cab because cab file \"{0}\" doesn't exist", cabFile));
			}

			DirectoryInfo diOutput = new DirectoryInfo(outputPath);
			diOutput.Create();

			string commandArgs = string.Format(
				" -p -o x \"{0}\" *", 
				cabFile
				);
			// Files are extracted into outputPath because it is passed as the working directory.
			RunCabArc(commandArgs, outputPath);
		}

		private static void RunCabArc(string commandArgs, string workingDir)
		{
			//Make sure the working dir ends with a trailing slash.
			if (!workingDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				workingDir = workingDir + Path.DirectorySeparatorChar;
			}
			string program = 
                Path.Combine(NS.Installation.InstallationHelper.InstallPath, @"bin\cabarc.exe");
			ProcessStartInfo psi = new ProcessStartInfo(program, commandArgs);
			psi.CreateNoWindow = false;
			psi.WindowStyle = ProcessWindowStyle.Hidden;
			psi.WorkingDirectory = workingDir;

			Process p = Process.Start(psi);
			// Blocks until cabarc exits, so the process has finished before GenerateCab or
			// ExtractCab returns.
			p.WaitForExit();
		}
	}
}
