/*
 * Finds, downloads, checks and installs application updates. GetUpdates queues one thread-pool
 * work item per entry in UpdateLocations. Each item fetches an XML list, keeps matching
 * descriptors in a shared list and sets its own slot in a shared finished array, while the caller
 * waits on that array. RetrieveUpdate downloads a descriptor's file into the temp update folder
 * and keeps it only if its RSA signature checks out against the embedded public key. InstallUpdate
 * compiles the embedded wrapper source into an executable in that same folder and starts it, and
 * the wrapper runs the installer and then relaunches the application.
 */
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Net;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.InteropServices;
using Brareza.Diagnostics.Support;
using Microsoft.CSharp;

namespace Brareza.Diagnostics.AutoUpdate {
	//
	// Constants
	//

	public class UpdateService {
		private const int MaxResponseSize = 1073741824;
		/// <summary>
		/// Filled on the first read of AutoUpdateVersion and reused after that.
		/// </summary>
		private static string autoUpdateVersion = null;
		/// <summary>
		/// Target version passed by the overloads that take no version.
		/// </summary>
		private static readonly Version UnknownVersion = new Version (9999, 9999, 9999, 9999);

		/// <summary>
		/// RSA public key in XML form, imported by VerifySignature on each check.
		/// </summary>
		private const string UpdatesPublicKey = "\r\n\t\t\t" +
			"<RSAKeyValue>" +
			"<Modulus>rifOmHYRzTsULmZeTyPqDjnUuhksagQIduP8G04MvqH8PdandcGUwtKV3c\r\n\t\t\t" +
			"wYRoJ2yNdRlciqs80VJjMEd16H5vFvmjt0ghwNYYNV/JqEzkmr6eDSJLzbBXgIFDpSIRd6mxK6u9nxqs\r\n\t\t\t" +
			"DBWD78YxRFpZZATTi30fKbri1meO8LQkaJ/5hkGEjbn09y/Wk5wCGf6PyXiTMLJDYpsSLMDZ2uDxhXbd\r\n\t\t\t" +
			"gARX59q6CkFSvOBbAKicGUH4lNRF+5y60+ggxZl6sf162NQHR4TbkVMWFf57l3sC2H8FuX8w2OF/0UlD\r\n\t\t\t" +
			"BgeNXa2wRTXcWkerl1mqXXagP8P7UaPpgw8EB69POzPw==</Modulus>" +
			"<Exponent>AQAB</Exponent\r\n\t\t\t>" +
			"</RSAKeyValue>";

		/// <summary>
		/// Source of a standalone program that InstallUpdate compiles at run time; the doubled
		/// quotes are verbatim-string escapes. It needs four arguments (installer path, application
		/// path, application parameters, updater version) and exits at once if given fewer. It
		/// waits for the installer to exit. If a process running the application path is still
		/// alive, it sleeps five seconds once, then relaunches the application. It writes console
		/// output only when SetConsoleTitle succeeded.
		/// </summary>
		private const string InstallUpdateExe = @"
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;

namespace InstallUpdateExe {
	public class EntryPoint {
		public static void Main (string[] args) {
			bool hasWindow = false;
			try {
				if (args.Length < 4) {
					return;
				}

				string updatePath = args[0];
				string applicationPath = args[1];
				string applicationParameters = args[2];
				string autoUpdateVersion = args[3];

				try {
					hasWindow = SetConsoleTitle(string.Concat(""Brareza Diagnostics Auto-Update ("", autoUpdateVersion, "")""));
				} catch {}

				if (hasWindow) {
					Console.Write(""--  Brareza Diagnostics Auto-Update  -------------------------------------------"");
					Console.WriteLine(string.Empty);
					Console.Write(""Installing Update: "");
					Console.WriteLine(Path.GetFileName(updatePath));
				}
				
				ProcessStartInfo info;

				info = new ProcessStartInfo(updatePath);
				Process.Start(info).WaitForExit();

				if (hasWindow) {
					Console.Write(""Launching Application: "");
					Console.Write(Path.GetFileName(applicationPath));

					if (applicationParameters.Length > 0) {
						Console.Write("" "");
						Console.WriteLine(applicationParameters);
					}
					else {
						Console.WriteLine(string.Empty);
					}
				}

				try {
					foreach (Process process in Process.GetProcesses()) {
						try {
							if (!process.HasExited && process.MainModule.FileName == applicationPath) {
								Thread.Sleep(5000);
								break;
							}
						} catch {}
					}
				} catch {}

				info = new ProcessStartInfo(applicationPath, applicationParameters);
				Process.Start(info);

				if (hasWindow) {				
					Console.WriteLine(""Done."");
					Thread.Sleep(3000);
				}

			} catch (Exception e) {
				if (hasWindow) {
					Console.WriteLine(""Abnormal program termination."");
					Console.WriteLine(""----"");
					Console.WriteLine(e.ToString());
					Console.WriteLine(""----"");
					Console.ReadLine();
				}
			}
		}

		[DllImport(""Kernel32.dll"")]
		private static extern bool SetConsoleTitle (string consoleTitle);
	}
}
";

		/// <summary>
		/// Queried in parallel by GetUpdates; the length sets both the number of work items and the
		/// size of the finished array.
		/// </summary>
		private static readonly string[] UpdateLocations = new string[] {
			"http://www.updates.example/imports/6_0/Core/Diagnostics/Updates.xml",
			"http://www-acc.updates.example/imports/6_0/Core/Diagnostics/Updates.xml",
			"http://www-latest.updates.example/imports/6_0/Core/Diagnostics/Updates.xml",
		};

		//
		// Methods
		//

		public UpdateService () {}

		/// <summary>
		/// A null product name turns off filtering, so every descriptor from every location is
		/// returned.
		/// </summary>
		public UpdateDescriptor[] GetUpdates () {
			return GetUpdates (null, UnknownVersion);
		}

		public UpdateDescriptor[] GetUpdates (string productName) {
			return GetUpdates (productName, UnknownVersion);
		}

		/// <summary>
		/// Thread-pool work for one location; the state array must keep the order built in
		/// GetUpdates: location, product, version, shared list, slot index, finished flags.
		/// </summary>
		private void GetUpdatesAsync (object state) {
			object[] parameters = (object[])state;

			string location = (string)parameters[0];
			string productName = (string)parameters[1];
			Version targetVersion = (Version)parameters[2];

			ArrayList updates = (ArrayList)parameters[3];
			int index = (int)parameters[4];
			bool[] finished = (bool[])parameters[5];

			DateTime startTime = DateTime.Now;
			Trace.WriteLine ("[" + startTime.ToString () + "] Looking for updates at: " + location);

			try {
				string relativePath;
				// Base passed to FromXml with the XML, the location up to and including its last
				// slash, e.g. "a/b/Updates.xml" gives "a/b/".
				int index2 = location.LastIndexOf ('/');

				if (index2 >= 0) {
					relativePath = location.Substring (0, index2 + 1);
				}
				else {
					relativePath = string.Empty;
				}

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create (location);
				request.AllowAutoRedirect = true;
				request.Referer = "Brareza Diagnostics Auto-Update (" + AutoUpdateVersion + ")";
				// Milliseconds; a slow location fails fast and only drops its own results.
				request.Timeout = 2000;
				request.Proxy = ConfigurationSupport.GetDefaultProxy ();

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse ()) {
					if (response.StatusCode == HttpStatusCode.OK) {
						Stream responseStream = response.GetResponseStream ();
						StreamReader reader = new StreamReader (responseStream);

						string xml = reader.ReadToEnd ();

						// A non-OK status is only traced, and no descriptors are added.
						foreach(UpdateDescriptor descriptor in UpdateDescriptor.FromXml (xml, relativePath)) {
							if (productName == null || descriptor.IsTarget (productName, targetVersion)) {
								// Several work items add at once, so the shared list is locked;
								// Contains relies on UpdateDescriptor equality to drop entries
								// listed by more than one location.
								lock (updates) {
									if (!updates.Contains (descriptor)) {
										updates.Add (descriptor);
									}
								}
							}
						}
					}
					else {
						Trace.WriteLine ("Response code: " + response.StatusCode);
					}
				}
			}
			catch (Exception e) {
				// Any failure, such as a timeout or bad XML, is traced and swallowed so the other
				// locations still count.
				Trace.WriteLine (e.Message);
			}
			finally {
				// Set in finally so the slot is marked even after an exception; otherwise
				// GetUpdates would wait forever. PulseAll wakes the waiting caller to recheck
				// every flag.
				lock (finished) {
					finished[index] = true;
					Monitor.PulseAll (finished);
				}
			}

			DateTime finishTime = DateTime.Now;
			Trace.WriteLine ("[" + finishTime.ToString () + ", " + (finishTime - startTime).TotalMilliseconds + "ms] Done looking for updates at: " + location);
		}

		public virtual UpdateDescriptor[] GetUpdates (string productName, Version targetVersion) {
			ArrayList updates = new ArrayList ();
			bool[] finished = new bool[UpdateLocations.Length];

			for (int i = 0; i < UpdateLocations.Length; i++) {
				object[] parameters = new object[] { UpdateLocations[i], productName, targetVersion, updates, i, finished };
				ThreadPool.QueueUserWorkItem (GetUpdatesAsync, parameters);
			}

			bool done = false;

			// A pulse means only one slot changed, so every flag is rechecked on each wake. Flags
			// are set under the same lock that Wait releases, so no pulse can slip in between the
			// check and the wait.
			while (!done) {
				done = true;
				lock (finished) {
					for (int i = 0; i < finished.Length; i++) {
						if (!finished[i]) {
							done = false;
							break;
						}
					}
					if (!done) {
						Monitor.Wait (finished);
					}
				}
			}

			// Result order follows the order in which locations answered, not the array order.
			return (UpdateDescriptor[])updates.ToArray (typeof (UpdateDescriptor));
		}

		private static string AutoUpdateVersion {
			get {
				if (autoUpdateVersion == null) {
					// Version of the assembly holding this class, sent as part of the Referer
					// header and passed to the wrapper.
					autoUpdateVersion = Assembly.GetExecutingAssembly ().GetName ().Version.ToString ();
				}
				return autoUpdateVersion;
			}
		}

		//
		// Async Methods
		//

		public IAsyncResult BeginGetUpdates (AsyncCallback completeCallback) {
			return BeginGetUpdates (null, UnknownVersion, completeCallback);
		}

		public IAsyncResult BeginGetUpdates (string productName, AsyncCallback completeCallback) {
			return BeginGetUpdates (productName, UnknownVersion, completeCallback);
		}

		public IAsyncResult BeginGetUpdates (string productName, Version targetVersion, AsyncCallback completeCallback) {
			GetUpdatesDelegate invoker = new GetUpdatesDelegate (GetUpdates);
			// The delegate itself is the async state, which EndGetUpdates casts back, so
			// EndGetUpdates only accepts results from this method.
			return invoker.BeginInvoke (productName, targetVersion, completeCallback, invoker);
		}

		public UpdateDescriptor[] EndGetUpdates (IAsyncResult asyncResult) {
			GetUpdatesDelegate invoker = (GetUpdatesDelegate)asyncResult.AsyncState;
			return invoker.EndInvoke (asyncResult);
		}

		//
		// Methods
		//

		public virtual void InstallUpdate (string updatePath) {
			// Element 0 is the program itself, so copying starts at 1. Each argument is quoted
			// with inner quotes backslash-escaped, e.g. [app, a b, x"y] becomes "a b" "x\"y" with
			// a trailing space.
			string[] parameters = Environment.GetCommandLineArgs ();
			StringBuilder sb = new StringBuilder ();

			for (int i = 1; i < parameters.Length; i++) {
				sb.Append ("\"");
				sb.Append (parameters[i].Replace("\"", "\\\"") );
				sb.Append ("\"");
				sb.Append (" ");
			}

			InstallUpdate (updatePath, Process.GetCurrentProcess ().MainModule.FileName, sb.ToString ());
		}

		public virtual void InstallUpdate (string updatePath, string applicationPath, string applicationParameters) {
			// Same temp folder that RetrieveUpdate downloads into.
			string workingDirectory = Path.GetTempPath() + "ADUpdate";
			string wrapperPath = workingDirectory + Path.DirectorySeparatorChar + "BrarezaDiagnosticsInstallUpdate.exe";

			if (!Directory.Exists(workingDirectory)) {
				Directory.CreateDirectory(workingDirectory);
			}
			else if (File.Exists(wrapperPath)) {
				try {
					File.Delete(wrapperPath);
				}
				catch {
					throw new Exception("Failed to compile installation wrapper executable.");
				}
			}

			// False means the assembly is written to wrapperPath rather than kept in memory, and
			// its path comes back as PathToAssembly.
			CompilerParameters compilerParameters = new CompilerParameters(new string[] { "mscorlib.dll", "System.dll" }, wrapperPath, false);
			compilerParameters.GenerateExecutable = true;

			CompilerResults result = new CSharpCodeProvider ().CompileAssemblyFromSource (compilerParameters, new string[] { InstallUpdateExe });
			// The error text lists each compiler error and then the source with four-digit line
			// numbers, so error positions can be matched to lines.
			if (result.Errors.HasErrors) {
				StringWriter sw = new StringWriter();
				sw.WriteLine("Failed to compile installation wrapper executable.");

				foreach (CompilerError error in result.Errors) {
					sw.WriteLine(error.ToString());
				}

				sw.WriteLine("--");

				string line;

				StringReader reader = new StringReader(InstallUpdateExe);

				for (int i = 1; (line = reader.ReadLine()) != null; i++) {
					sw.Write(i.ToString("0000"));
					sw.Write(" : ");
					sw.WriteLine(line);
				}

				throw new Exception(sw.ToString());
			}
			else {
				// Four quoted arguments matching args[0] to args[3] in the wrapper. An
				// already-quoted parameter string from the one-argument overload has its quotes
				// escaped again, so the wrapper gets it as one argument.
				StringBuilder arguments = new StringBuilder();

				arguments.Append("\"");
				arguments.Append(updatePath.Replace("\"", "\\\""));
				arguments.Append("\"");
				arguments.Append(" ");

				arguments.Append("\"");
				arguments.Append(applicationPath.Replace("\"", "\\\""));
				arguments.Append("\"");
				arguments.Append(" ");

				arguments.Append("\"");
				arguments.Append(applicationParameters.Replace("\"", "\\\""));
				arguments.Append("\"");
				arguments.Append(" ");

				arguments.Append("\"");
				arguments.Append(AutoUpdateVersion.Replace("\"", "\\\""));
				arguments.Append("\"");

				{
					ProcessStartInfo info = new ProcessStartInfo (result.PathToAssembly, arguments.ToString ());
					info.CreateNoWindow = true;
					// Returns without waiting; the wrapper runs alone, which lets the caller exit
					// before the installer starts.
					Process.Start (info);
				}
			}
		}

		public virtual string RetrieveUpdate (UpdateDescriptor descriptor, UpdateProgressCallback callback) {
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create (descriptor.UpdateLocation);
			request.AllowAutoRedirect = true;
			request.Referer = "Brareza Diagnostics Auto-Update (" + AutoUpdateVersion + ")";
			// Only bounds the wait for the response; it does not limit how long the body read
			// takes.
			request.Timeout = 3000;
			request.Proxy = ConfigurationSupport.GetDefaultProxy ();

			Trace.WriteLine ("Retrieving update at: " + descriptor.UpdateLocation);

			try {
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse ()) {
					if (response.StatusCode == HttpStatusCode.OK) {
						Stream stream = response.GetResponseStream ();
						// ContentLength is -1 when the server sends none; then the cached-file
						// size check cannot match and the callback gets -1 as the total.
						long totalSize = response.ContentLength;

						if (callback != null) {
							callback (0, totalSize);
						}

						string fileName = Path.GetFileName (descriptor.UpdateLocation);
						// Subfolder named "product (version)", e.g. product X version 1.2 gives
						// ...ADUpdate/X (1.2)/ followed by the file name.
						string tempPath = Path.GetTempPath () + "ADUpdate" + Path.DirectorySeparatorChar + descriptor.ProductName + " (" + descriptor.AvailableVersion.ToString () + ")" + Path.DirectorySeparatorChar;
						string localPath = tempPath + fileName;
						long position = 0;

						string updateFolder = Path.GetFullPath (Path.GetTempPath () + "ADUpdate") + Path.DirectorySeparatorChar;
						// The full path must start with the update folder plus a separator,
						// ignoring case. A name that climbs out of the folder returns null before
						// anything is created or written.
						if (!Path.GetFullPath (localPath).StartsWith (updateFolder, StringComparison.OrdinalIgnoreCase)) {
							Trace.WriteLine ("Update path is outside the update folder: " + localPath);
							return null;
						}

						if (!Directory.Exists (tempPath)) {
							Trace.WriteLine ("Creating update folder: " + tempPath);
							Directory.CreateDirectory (tempPath);
						}
						else {
							FileInfo fileInfo = new FileInfo (localPath);

							// A file of matching length with a valid signature is returned without
							// downloading, and the callback reports it as complete. An invalid one
							// is deleted, with errors ignored, and downloaded again.
							if (fileInfo.Exists && fileInfo.Length == totalSize) {
								if (VerifySignature (localPath, descriptor.UpdateSignature)) {
									Trace.WriteLine ("Existing file validated.");

									if (callback != null) {
										callback (fileInfo.Length, totalSize);
									}

									return localPath;
								}
								else {
									try {
										File.Delete (localPath);
									}
									catch {}
								}
							}
						}

						// 32 KiB chunks; FileMode.Create truncates any file left at the same path.
						byte[] buffer = new byte[32 * 1024];

						using (FileStream fileStream = new FileStream (localPath, FileMode.Create, FileAccess.Write, FileShare.None)) {
							while (true) {
								int bytesRead = stream.Read(buffer, 0, buffer.Length);

								if (bytesRead == 0) {
									break;
								}

								fileStream.Write (buffer, 0, bytesRead);
								position += bytesRead;

								if (callback != null) {
									callback (position, totalSize);
								}
							}
						}

						// Checked only after the file stream is closed, because VerifySignature
						// opens the file with FileShare.None.
						if (!VerifySignature(localPath, descriptor.UpdateSignature)) {
							Trace.WriteLine("Update fails signature check.");
							
							try {
								File.Delete (localPath);
							}
							catch {}

							return null;
						}

						return localPath;
					}

					Trace.WriteLine("Response code: " + response.StatusCode);
					return null;
				}
			}
			catch (Exception e) {
				Trace.WriteLine (e.Message);
				return null;
			}
		}

		//
		// Async Methods
		//

		public IAsyncResult BeginRetrieveUpdate (UpdateDescriptor descriptor, UpdateProgressCallback callback, AsyncCallback completeCallback) {
			RetrieveUpdateDelegate invoker = new RetrieveUpdateDelegate (RetrieveUpdate);
			return invoker.BeginInvoke (descriptor, callback, completeCallback, invoker);
		}

		public string EndRetrieveUpdate (IAsyncResult asyncResult) {
			RetrieveUpdateDelegate invoker = (RetrieveUpdateDelegate)asyncResult.AsyncState;
			return invoker.EndInvoke (asyncResult);
		}

		//
		// Methods
		//

		private static bool VerifySignature (string filePath, string signature) {
			// Hashes the file with SHA-1 and checks the Base64 signature against that hash with
			// the public key. Bad Base64, a missing or locked file or a key error all return
			// false.
			try {
				byte[] hashSignature = Convert.FromBase64String (signature);
				byte[] hash;

				SHA1 sha1 = SHA1.Create ();

				using (FileStream fileStream = new FileStream (filePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
					hash = sha1.ComputeHash (fileStream);
				}

				// The 2048-bit key generated here is replaced by the imported public key.
				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider (2048);
				rsa.FromXmlString (UpdatesPublicKey);

				return rsa.VerifyHash(hash, CryptoConfig.MapNameToOID ("SHA1"), hashSignature);
			}
			catch {
				return false;
			}
		}

		//
		// Delegates
		//

		private delegate UpdateDescriptor[] GetUpdatesDelegate (string productName, Version targetVersion);
		/// <summary>
		/// Signatures match the synchronous methods so BeginInvoke and EndInvoke carry their
		/// arguments and results.
		/// </summary>
		private delegate string RetrieveUpdateDelegate (UpdateDescriptor descriptor, UpdateProgressCallback callback);
	}
}
