/*
 * Builds and parses command lines for SVSCMD.EXE, converting between a text line and an instance
 * that holds a layer GUID, an install mode and force / no-desktop-refresh flags. GetCmdLine writes
 * "SVSCMD.EXE <guid> <verbs> <options>" for the chosen mode. ParseCmdLine reads an uppercased line
 * back into an instance the caller supplies: it takes the GUID and the first verb by position,
 * then probes the whole line for companion verbs, a path and option flags with substring checks.
 * Parsing only assigns the fields its matched branch touches, so every other field keeps the value
 * the instance already held.
 */
using System;
using System.Text;
using Brareza.NS.Exceptions;

namespace Brareza.SoftwareManagement.CommandLineUtility
{
	public class SvsCommandLineGeneration
	{
		public bool ForceCmdOption
		{
			get => m_bForceCmd;
            set => m_bForceCmd = value;
        }

		public bool NoDesktopRefreshOption
		{
			get => m_bNoDesktopRefresh;
            set => m_bNoDesktopRefresh = value;
        }

		public string VsaFilePath
		{
			get => m_strVsaPath;
            set => m_strVsaPath = value;
        }

		public SVSInstallMode InstallationMode
		{
			get => m_iInstallMode;
            set => m_iInstallMode = value;
        }

		public string FileName
		{
			get =>	m_strFileName;
            set => m_strFileName = value;
        }

		public Guid LayerGuid
		{
			get =>	m_guidLayer;
            set => m_guidLayer = value;
        }

		private string m_strVsaPath = string.Empty;
		private Guid m_guidLayer = Guid.Empty;
		private bool m_bForceCmd;
		private bool m_bNoDesktopRefresh;
		/// <summary>
		/// GetCmdLine writes this into the -PATH argument, while ParseCmdLine stores a parsed path
		/// in VsaFilePath instead.
		/// </summary>
		private string m_strFileName = string.Empty;
		private SVSInstallMode m_iInstallMode;

		public SvsCommandLineGeneration()
		{
			// Default mode is Import, so a fresh instance builds an IMPORT line, and parsing a
			// line with no recognised verb leaves Import in place.
			m_iInstallMode = SVSInstallMode.Import;
		}

        /// <summary>
        /// The switch takes the mode from the argument, but the GUID, file name and flags come from
        /// this instance. A mode outside the listed cases yields just "SVSCMD.EXE ". Guid.ToString
        /// gives the 36-character lowercase hyphenated form.
        /// </summary>
        public string GetCmdLine(SvsCommandLineGeneration vsaCmdLine)
		{
			if (vsaCmdLine == null)
			{
				throw new BrireRenNullReferenceException();
			}

			var sb = new StringBuilder();

			sb.Append("SVSCMD.EXE ");

			switch(vsaCmdLine.m_iInstallMode)
			{
				case SVSInstallMode.Import:
					// With force off the format still ends in a space, e.g. SVSCMD.EXE <guid>
					// IMPORT -PATH "a.vsa" followed by a trailing blank.
					sb.AppendFormat("{0} IMPORT -PATH \"{1}\" {2}", LayerGuid.ToString(), m_strFileName, (m_bForceCmd) ? "-F" : "");
					break;
				case SVSInstallMode.ImportAndActivate:
					sb.AppendFormat("{0} IMPORT -PATH \"{1}\" ACTIVATE", LayerGuid.ToString(), m_strFileName);
					break;
				case SVSInstallMode.Activate:
				  sb.AppendFormat("{0} ACTIVATE {1}", LayerGuid.ToString(), (m_bNoDesktopRefresh) ? "-NDR" : "");
					break;
				case SVSInstallMode.Deactivate:
					// Joins both options with one space: force plus no-refresh gives "-F -NDR",
					// no-refresh alone gives "-NDR", and neither leaves an empty slot and a
					// trailing space.
					var options = (m_bForceCmd) ? "-F" : string.Empty;
					if (m_bNoDesktopRefresh)
					{
						options += (string.IsNullOrEmpty(options)) ? "-NDR" : " -NDR";
					}
					sb.AppendFormat("{0} DEACTIVATE {1}", LayerGuid.ToString(), options);
					break;
				case SVSInstallMode.Delete:
					sb.AppendFormat("{0} DELETE {1}", LayerGuid.ToString(), (m_bForceCmd) ? "-F" : "");
					break;
				case SVSInstallMode.Reset:
					sb.AppendFormat("{0} RESET {1}", LayerGuid.ToString(), (m_bForceCmd) ? "-F" : "");
					break;
				case SVSInstallMode.ResetAndActivate:
					sb.AppendFormat("{0} RESET ACTIVATE", LayerGuid.ToString());
					break;
				case SVSInstallMode.ResetAndDeactivate:
					if (m_bForceCmd)
					{
						// -F is repeated so that each of the two steps is forced.
						sb.AppendFormat("{0} RESET -F DEACTIVATE -F", LayerGuid.ToString());
					}
					else
					{
						sb.AppendFormat("{0} RESET DEACTIVATE", LayerGuid.ToString());
					}
					break;
				case SVSInstallMode.SetActiveOnStartUp:
				  sb.AppendFormat("{0} AUTOACTIVATE -Y", LayerGuid.ToString());
					break;
				case SVSInstallMode.SetNotActiveOnStartUp:
				    sb.AppendFormat("{0} AUTOACTIVATE -N", LayerGuid.ToString());
					break;
				case SVSInstallMode.DeactivateAndDelete:
					if (m_bForceCmd)
					{
						sb.AppendFormat("{0} DEACTIVATE -F DELETE -F", LayerGuid.ToString());
					}
					else
					{
						sb.AppendFormat("{0} DEACTIVATE DELETE", LayerGuid.ToString());
					}
					break;
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Returns without changes on null input or when SVSCMD is absent. Matching runs ordinally
		/// on an uppercased copy, so input case does not matter, and any path read back is
		/// uppercase too.
		/// </summary>
		public static void ParseCmdLine(string strCmdLine,ref SvsCommandLineGeneration svsCmdLine)
		{
			if(strCmdLine == null)
			{
				return;
			}

			string fullCmdUpper = strCmdLine.ToUpper();
			int iIndex = fullCmdUpper.IndexOf("SVSCMD.EXE", StringComparison.Ordinal);
			if(-1 != iIndex)
			{
				// Skips the 10-character name plus one separator to land on the GUID's first
				// character. The bare "SVSCMD" form skips 6 + 1.
				iIndex += 11;
			}
			else
			{
				iIndex = fullCmdUpper.IndexOf("SVSCMD", StringComparison.Ordinal);
				if(-1 != iIndex)
				{
					iIndex += 7;
				}
			}

			// Only the not-found value -1 can be below 1 here, because a match at 0 has already
			// been advanced to 7 or 11.
			if(iIndex <1)
			{
				return;
			}
			// A GUID needs 36 characters plus at least one more after it, so a shorter tail clears
			// LayerGuid without trying to parse.
			if(fullCmdUpper.Length > 36 + iIndex)
			{
				try
				{
					// If no space follows the GUID, iTemp is negative and Substring throws into
					// the catch. An unparseable token also throws, from the Guid constructor. In
					// both cases iIndex is not advanced, so the verb is then read from where the
					// GUID was expected.
					int iTemp = fullCmdUpper.IndexOf(" ", iIndex, StringComparison.Ordinal) - iIndex;					
					string strGuid = fullCmdUpper.Substring(iIndex,iTemp); 
					svsCmdLine.LayerGuid = new Guid(strGuid);
					// Steps past the GUID and its space. Example: "SVSCMD <36 chars> IMPORT" has
					// iIndex 7 and the space at 43, so iTemp is 36 and iIndex becomes 44, at
					// "IMPORT".
					iIndex = iIndex + iTemp + 1;
				}
				catch(Exception)
				{
					svsCmdLine.LayerGuid = Guid.Empty;
				}
			}
			else
			{
				svsCmdLine.LayerGuid = Guid.Empty;
			}

			// A line ending right after the GUID carries no verb, so mode and flags stay as they
			// were.
			if(iIndex >= fullCmdUpper.Length)
			{
				return;
			}

			string cmd = string.Empty;
			if(fullCmdUpper[iIndex] == '"')
			{
				// command start with quote, so path will always end in a quote
				int iTemp = fullCmdUpper.IndexOf("\"", iIndex+1, StringComparison.Ordinal) - iIndex-1;
				cmd = fullCmdUpper.Substring(iIndex+1,iTemp); 
			}
			else
			{
				// command does not start with a "
				int iTemp = (fullCmdUpper.IndexOf(" ", iIndex, StringComparison.Ordinal) - iIndex);
				// iTemp is 0 when iIndex already sits on a space, e.g. two spaces after the GUID.
				// The rest of the line then becomes cmd and matches no case.
				if (iTemp >0)
				{
					cmd = fullCmdUpper.Substring(iIndex,iTemp); // found a space to terminate the command
				}
				else
				{
					cmd = fullCmdUpper.Substring(iIndex); // no space so it is the end of the line
				}
			}
			if(!string.IsNullOrEmpty(cmd))
			{
				// Only the first token picks the branch. The probes then scan the whole line, so a
				// second verb anywhere turns, for example, RESET into ResetAndActivate. An
				// unrecognised token leaves everything except LayerGuid untouched.
				switch(cmd)
				{
					case "RESET":
					case "R":
						// Activate is tested before Deactivate, so a line containing both yields
						// ResetAndActivate, and force is not read.
						if (IsActivateSet(fullCmdUpper))
						{
							svsCmdLine.InstallationMode = SVSInstallMode.ResetAndActivate;
						}
						else if (IsDeactivateSet(fullCmdUpper))
						{
							svsCmdLine.InstallationMode = SVSInstallMode.ResetAndDeactivate;
							svsCmdLine.ForceCmdOption = IsForceSet(fullCmdUpper);
						}
						else
						{
							svsCmdLine.InstallationMode = SVSInstallMode.Reset;
							svsCmdLine.ForceCmdOption = IsForceSet(fullCmdUpper);
						}
						break;
					case "ACTIVATE":
					case "A":
						svsCmdLine.InstallationMode = SVSInstallMode.Activate;
						svsCmdLine.NoDesktopRefreshOption = IsNoDesktopRefreshSet(fullCmdUpper);
						break;
					case "IMPORT":
					case "I":
						if (IsActivateSet(fullCmdUpper))
						{
							svsCmdLine.InstallationMode = SVSInstallMode.ImportAndActivate;
						}
						else
						{
							svsCmdLine.InstallationMode = SVSInstallMode.Import;
							svsCmdLine.ForceCmdOption = IsForceSet(fullCmdUpper);
						}
						// The path is read for both import modes, from -PATH or -P.
						svsCmdLine.VsaFilePath = IsPathSet(fullCmdUpper);
						break;
					case "DEACTIVATE":
					case "D":
						if (IsDeleteSet(fullCmdUpper))
						{
							svsCmdLine.InstallationMode = SVSInstallMode.DeactivateAndDelete;
						}
						else
						{
							svsCmdLine.InstallationMode = SVSInstallMode.Deactivate;
							svsCmdLine.NoDesktopRefreshOption = IsNoDesktopRefreshSet(fullCmdUpper);
						}
						// Unlike the other combined modes, force is read for both deactivate
						// variants.
						svsCmdLine.ForceCmdOption = IsForceSet(fullCmdUpper);
						break;
					case "DELETE":
					case "DEL":
						if (IsDeactivateSet(fullCmdUpper))
						{
							svsCmdLine.InstallationMode = SVSInstallMode.DeactivateAndDelete;
						}
						else
						{
							svsCmdLine.InstallationMode = SVSInstallMode.Delete;
							svsCmdLine.ForceCmdOption = IsForceSet(fullCmdUpper);
						}
						break;
					case "AUTO":
					case "AUTOACTIVATE":
						// If neither -Y nor -N follows the verb, the mode is left unchanged.
						if (IsOnStartUpSet(fullCmdUpper))
						{
							svsCmdLine.InstallationMode = SVSInstallMode.SetActiveOnStartUp;
						}
						else if (IsNotOnStartUpSet(fullCmdUpper))
						{
							svsCmdLine.InstallationMode = SVSInstallMode.SetNotActiveOnStartUp;
						}
						break;
				}
			}
		}

		private static bool IsForceSet(string cmd)
		{
			var bForce = false;
			// Matches after a space anywhere in the line, including inside a path. " -F" already covers " -FORCE".
			if(cmd.Contains(" -F") || cmd.Contains(" -FORCE"))
			{
				bForce = true;
			}
			return bForce;
		}

		private static bool IsNoDesktopRefreshSet(string cmd)
		{
			var bNoDesktopRefresh = false;
			// Both spellings are needed because "-NODESKTOPREFRESH" does not contain "-NDR".
			if(cmd.Contains("-NDR") || cmd.Contains("-NODESKTOPREFRESH"))
			{
				bNoDesktopRefresh = true;
			}
			return bNoDesktopRefresh;
		}

		private static string IsPathSet(string cmd)
		{
			string strPath = string.Empty;
			// "-PATH" is tried first because "-P" also matches inside it and would leave the path
			// starting at "ATH". The lengths 5 and 2 skip the matched option name.
			int iOptionLength = 5;
			int iIndex = cmd.IndexOf("-PATH", StringComparison.Ordinal);
			if(-1 == iIndex)
			{
				iOptionLength = 2;
				iIndex = cmd.IndexOf("-P", StringComparison.Ordinal);
				if(-1 == iIndex)
				{
					return string.Empty;
				}
			}
			iIndex += iOptionLength;
			while(iIndex < cmd.Length && cmd[iIndex] == ' ')
			{
				iIndex++;
			}
			if(iIndex >= cmd.Length)
			{
				return string.Empty;
			}
			if(cmd[iIndex] == '"') // Start with a quote, will always end in one
			{
				// Example: for -PATH "C:\APPS\X.VSA", iIndex lands on the opening quote after the
				// space is skipped, and the text between the quotes, C:\APPS\X.VSA, is returned.
				int iTemp = cmd.IndexOf("\"", iIndex+1, StringComparison.Ordinal) - iIndex-1;
				strPath = cmd.Substring(iIndex+1,iTemp); 
			}
			else
			{
				// command does not start with a "
				int iTemp = (cmd.IndexOf(" ", iIndex, StringComparison.Ordinal) - iIndex);
				// Spaces were skipped above, so iTemp cannot be 0 here. A negative value means no
				// later space, and the rest of the line is the path.
				if (iTemp >0)
				{
					strPath = cmd.Substring(iIndex,iTemp); // found a space to terminate the path
				}
				else
				{
					strPath = cmd.Substring(iIndex); // no space so it is the end of the line
				}
			}
			return strPath;
		}

		private static bool IsActivateSet(string cmd)
		{
			var bActivate = false;
			// " A" matches only as a bare token, followed by a space or the end of the line.
			if(cmd.Contains(" ACTIVATE") || cmd.Contains(" A ") || cmd.EndsWith(" A", StringComparison.Ordinal) || cmd.Contains(" \"A\"") || cmd.Contains(" \"ACTIVATE\""))
			{
					bActivate =  true;
			}
			return bActivate;				
		}

		private static bool IsDeactivateSet(string cmd)
		{
			var bDeactivate = false;
			if(cmd.Contains(" DEACTIVATE") || cmd.Contains(" \"D\"") || cmd.Contains(" \"DEACTIVATE\""))
			{
					bDeactivate = true;
			}
			else 
			{
				if(cmd.Contains(" D"))
				{
					// Only the first " D" is inspected. It counts when it ends the line or is
					// followed by a space, so "RESET D" is Deactivate, but a first " DELETE" makes
					// the result false even if a bare " D " comes later.
					int i = cmd.IndexOf(" D", StringComparison.Ordinal);
					var cmdLength = cmd.Length;
					if((cmdLength - 2) == i) 
					{
						bDeactivate = true; // The command ends with " D", so it is Deactivate
					}
					else
					{
						if(cmd[i+2] == ' ')  // If there is another space after the " D", it is a Deactivate
						{
							bDeactivate = true;
						}
					}
				}
			}
			return bDeactivate;
	  }

		private static bool IsDeleteSet(string cmd)
		{
			var bDelete = false;
			// " DEL" also matches " DELETE" and any other token that starts with DEL.
			if(cmd.Contains(" DELETE") || cmd.Contains(" DEL") || cmd.Contains(" \"DEL\"") || cmd.Contains(" \"DELETE\""))
			{
					bDelete = true;
			}
			return bDelete;
		}

		private static bool IsOnStartUpSet(string cmd)
		{
			var bOnStartUp = false;
			// "AUTOACTIVATE -Y" does not contain "AUTO -Y", so both forms are listed. Each must be
			// separated from its flag by exactly one space.
			if(cmd.Contains("AUTO -Y") || cmd.Contains("AUTOACTIVATE -Y"))
			{
					bOnStartUp =  true;
			}
			return bOnStartUp;				
		}

		private static bool IsNotOnStartUpSet(string cmd)
		{
			var bNotOnStartUp = false;
			if(cmd.Contains("AUTO -N") || cmd.Contains("AUTOACTIVATE -N"))
			{
					bNotOnStartUp =  true;
			}
			return bNotOnStartUp;				
		}
	}
}
