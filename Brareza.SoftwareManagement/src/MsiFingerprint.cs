/*
 * Computes a text fingerprint of an MSI package from its table contents. GetMsiFingerprint opens
 * the package and calls GenerateHash, which first fills instance maps in order: Directory keys to
 * resolved relative paths, components to those paths, then self-registration costs and font titles
 * by file. GetTableHash then computes a CRC per row, with component and directory columns replaced
 * by resolved paths, and sums the row CRCs. GenerateHash appends eleven such sums as eight hex
 * digits each, 88 characters in all. The maps, the nest counter and the result field are
 * per-instance state rewritten on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Brareza.NS.Logging;
using Brareza.NS;
using System.Linq;

namespace Brareza.SoftwareManagement
{
    public class MsiFingerprint
    {
        /// <summary>
        /// Standard folder property names mapped to fixed relative paths; directory resolution
        /// stops at any of these keys and uses the fixed text instead of walking further up the
        /// Directory table.
        /// </summary>
        private Dictionary<string, string> m_msDirectoryFolderMap = new Dictionary<string, string>();
        /// <summary>
        /// Component key to the resolved path of its directory, filled by GetComponentDirectories
        /// and used by GetTableHash to replace component and directory column values.
        /// </summary>
        private Dictionary <string, string> m_msComponentDirectory = new Dictionary<string, string>();
        /// <summary>
        /// File key to SelfReg cost or Font title text; GetTableHash hashes this text in place of
        /// the File table's key column.
        /// </summary>
        private Dictionary<string, string> m_msSelfReg = new Dictionary<string, string>();
        /// <summary>
        /// Directory key to its resolved path without a leading backslash, filled by
        /// GetDirectoryTablePaths; it must be complete before GetComponentDirectories reads it.
        /// </summary>
        private Dictionary<string, string> m_msDirectoryPath = new Dictionary<string, string>();
        private Dictionary<string, string> m_msFont = new Dictionary<string, string>();
        /// <summary>
        /// Accumulates the hex group sums during GenerateHash; GetMsiFingerprint reads it once
        /// hashing has finished.
        /// </summary>
        private string m_csCompleteMSIHash = string.Empty;
        /// <summary>
        /// Counts GetDefaultDirectoryValue calls while resolving one Directory entry; it is reset
        /// to 0 per entry and never decremented, so it tracks the length of the parent chain, and
        /// reaching 100 aborts resolution.
        /// </summary>
        private int m_iNestLevel = -1;

        public MsiFingerprint()
        {
            m_msDirectoryFolderMap["WindowsFolder"] = "Windows";
            m_msDirectoryFolderMap["AppDataFolder"] = "Windows\\Profiles\\Application Data";
            m_msDirectoryFolderMap["FavoritesFolder"] = "Windows\\Profiles\\Favorites";
            m_msDirectoryFolderMap["FontsFolder"] = "Windows\\Fonts";
            m_msDirectoryFolderMap["PrintHoodFolder"] = "Windows\\Profiles\\PrintHood";
            m_msDirectoryFolderMap["ProgramFilesFolder"] = "Program Files";
            m_msDirectoryFolderMap["SendToFolder"] = "Windows\\Profiles\\SendTo";
            m_msDirectoryFolderMap["StartMenuFolder"] = "Windows\\Profiles\\Start Menu";
            m_msDirectoryFolderMap["SystemFolder"] = "Windows\\System32";
            m_msDirectoryFolderMap["TempFolder"] = "Windows\\Temp";
            m_msDirectoryFolderMap["CommonFilesFolder"] = "Program Files\\Common Files";
            m_msDirectoryFolderMap["NetHoodFolder"] = "Windows\\Profiles\\NetHood";
            m_msDirectoryFolderMap["ProgramMenuFolder"] = "Windows\\Profiles\\Start Menu\\Programs";
            m_msDirectoryFolderMap["StartupFolder"] = "Windows\\Profiles\\Start Menu\\Programs\\Startup";
            m_msDirectoryFolderMap["TemplateFolder"] = "Windows\\ShellNew";
            m_msDirectoryFolderMap["DesktopFolder"] = "Windows\\Profiles\\Desktop";
            m_msDirectoryFolderMap["PersonalFolder"] = "My Documents";
            m_msDirectoryFolderMap["RecentFolder"] = "Windows\\Profiles\\Recent";
            m_msDirectoryFolderMap["System16Folder"] = "Windows\\System";
            m_msDirectoryFolderMap["ProfilesFolder"] = "Windows\\Profiles";
            m_msDirectoryFolderMap["WWWROOT"] = "Default Web Site";
            m_msDirectoryFolderMap["System64Folder"] = "Windows\\System64";
            m_msDirectoryFolderMap["ProgramFiles64Folder"] = "Program Files64";
            m_msDirectoryFolderMap["CommonFiles64Folder"] = "Program Files64\\Common Files";
        }

        /// <summary>
        /// Opens the package read-only and returns the concatenated group checksums. The directory,
        /// component and self-registration maps are cleared between calls.
        /// </summary>
        public string GetMsiFingerprint(string sMsiPath)
        {
            string sFingerprint = string.Empty;
            // Opening read-only means nothing is written back to the package; failures opening it
            // propagate out of this method, and the using block disposes the database afterwards.
            using (Microsoft.Deployment.WindowsInstaller.Database msiDatabase = new Microsoft.Deployment.WindowsInstaller.Database(sMsiPath, Microsoft.Deployment.WindowsInstaller.DatabaseOpenMode.ReadOnly))
            {
                m_msDirectoryPath.Clear();
                m_msComponentDirectory.Clear();                
                m_msSelfReg.Clear();
                // GenerateHash only adds or overwrites map entries, so the clears above keep keys
                // from a previous package from altering this package's hash.
                GenerateHash(msiDatabase);
                sFingerprint = m_csCompleteMSIHash;
            }
            return sFingerprint;
        }

        /// <summary>
        /// The four map builders must run before any GetTableHash call, and directory paths before
        /// component directories, since each step reads the map the previous one filled. Groups are
        /// hashed in a fixed order and each appends one value, so reordering or regrouping the
        /// queries changes every fingerprint produced. Within a group only the total of the table
        /// sums is recorded.
        /// </summary>
        private bool GenerateHash(Microsoft.Deployment.WindowsInstaller.Database msiDatabase)
        {
            m_csCompleteMSIHash = string.Empty;
            GetDirectoryTablePaths(msiDatabase);
            GetComponentDirectories(msiDatabase);
            GetSelfRegFiles(msiDatabase);
            GetFontFiles(msiDatabase);

            uint dwChecksum = GetTableHash(msiDatabase, "SELECT `File`,`Component_`,`FileName`,`FileSize`,`Version`,`Language` from File", 0);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            dwChecksum = GetTableHash(msiDatabase, "SELECT `Root`,`Key`,`Name`,`Value` from Registry", 0);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            dwChecksum = GetTableHash(msiDatabase, "SELECT `HashPart1`,`HashPart2`,`HashPart3`,`HashPart4` from MsiFileHash", 0);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            dwChecksum = GetTableHash(msiDatabase, "SELECT `DirProperty`,`FileName`,`Section`,`Key`,`Value`,`Action` from IniFile", 0);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            // Override 3 sends Component_, Directory_ and WkDir through the component path map;
            // the TypeLib query below uses 2 for Component_ and Directory_.
            dwChecksum = GetTableHash(msiDatabase, "SELECT `Component_`,`Directory_`,`WkDir`,`Name`,`Target`,`Arguments`,`Description`,`Hotkey`,`IconIndex`,`ShowCmd` from Shortcut", 3);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            // These six tables share one appended value: their row CRC sums are added together,
            // wrapping on uint overflow, and a missing table adds 0.
            dwChecksum = GetTableHash(msiDatabase, "SELECT `CLSID`,`Context`,`ProgId_Default`,`Description`,`AppId_`,`FileTypeMask`,`IconIndex`,`DefInprocHandler`,`Argument`,`Attributes` from Class", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `ProgId`,`ProgId_Parent`,`Class_`,`Description`,`IconIndex` from ProgId", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Component_`,`Directory_`,`LibID`,`Language`,`Version`,`Description`,`Cost` from TypeLib", 2);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Extension_`,`Verb`,`Command`,`Argument`,`Sequence` from Verb", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Extension`,`ProgId_`,`MIME_` from Extension", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `AppId`,`RemoteServerName`,`LocalService`,`ServiceParameters`,`DllSurrogate`,`ActivateAtStorage`,`RunAsInteractiveUser` from AppId", 0);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            dwChecksum = GetTableHash(msiDatabase, "SELECT `Condition` from LaunchCondition", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `ContentType`,`Extension_`,`CLSID` from MIME", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `SourceName`,`DestName`,`SourceFolder`,`DestFolder`,`Options` from MoveFile", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `DirProperty`,`FileName`,`InstallMode` from RemoveFile", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `DirProperty`,`FileName`,`Section`,`Key`,`Value`,`Action` from RemoveIniFile", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Root`,`Key`,`Name` from RemoveRegistry", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `File_Manifest`,`File_Application`,`Attributes` from MsiAssembly", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Name`,`Value` from MsiAssemblyName", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Attribute`,`Value` from ODBCAttribute", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Description`,`DriverDescription`,`Registration` from ODBCDataSource", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Description` from ODBCDriver", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Attribute`,`Value` from ODBCSourceAttribute", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Description` from ODBCTranslator", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Name`,`Event`,`Arguments`,`Wait` from ServiceControl", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Name`,`DisplayName`,`ServiceType`,`StartType`,`ErrorControl`,`LoadOrderGroup`,`Dependencies`,`StartName`,`Password`,`Arguments`,`Description` from ServiceInstall", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Name`,`Value` from Environment", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `LockObject`,`Table`,`Domain`,`User`,`Permission` from LockPermissions", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Component_`,`File_`,`DestName`,`DestFolder` from DuplicateFile", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Component_Shared`,`Component_Application` from IsolatedComponent", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Component_`,`Directory_` from CreateFolder", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Component_`,`ExpType` from Complus", 0);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            // Property rows named ProductName, ProductVersion or ProductCode add nothing (see
            // GetTableHash), so packages differing only in those values produce the same value
            // here.
            dwChecksum = GetTableHash(msiDatabase, "SELECT `Property`,`Value` from Property", 0);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            dwChecksum = GetTableHash(msiDatabase, "SELECT `Directory`,`Directory_Parent`,`DefaultDir` from Directory", 0);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            dwChecksum = GetTableHash(msiDatabase, "SELECT `Action`,`Type`,`Source`,`Target` from CustomAction", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Action`,`Condition`,`Sequence` from InstallUISequence", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Action`,`Condition`,`Sequence` from InstallExecuteSequence", 0);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            dwChecksum = GetTableHash(msiDatabase, "SELECT `Property`,`Signature_` from AppSearch", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Signature_`,`Root`,`Key`,`Name`,`Type` from RegLocator", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Signature_`,`FileName`,`Section`,`Key`,`Field`,`Type` from IniLocator", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Signature_`,`ComponentId`,`Type` from CompLocator", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Signature_`,`Parent`,`Path`,`Depth` from DrLocator", 0);
            dwChecksum += GetTableHash(msiDatabase, "SELECT `Signature`,`FileName`,`MinVersion`,`MaxVersion`,`MinSize`,`MaxSize`,`MinDate`,`MaxDate`,`Languages` from Signature", 0);
            AppendChecksum(dwChecksum, ref m_csCompleteMSIHash);

            return false;
        }

        private void GetDirectoryTablePaths(Microsoft.Deployment.WindowsInstaller.Database msiDatabase)
        {
            using (View view = msiDatabase.OpenView("SELECT `Directory` from Directory"))
            {
                foreach (Record record in view)
                {
                    string sDirectory = record.GetString(1);
                    // These keys get no entry, so components placed directly in them find no path
                    // and hash their directory as an empty string.
                    if ((sDirectory == "TARGETDIR") || (sDirectory == "SOURCEDIR") || (sDirectory == "ProfilesFolder"))
                    {
                        continue;
                    }
                    string sKey = sDirectory;
                    string sPath = string.Empty;
                    // Reset per entry so the 100-call limit applies to each parent chain
                    // separately.
                    m_iNestLevel = 0;
                    GetDefaultDirectoryValue(msiDatabase, ref sPath, sDirectory);
                    if (sPath.Length > 0)
                    {
                        // Example: INSTALLDIR with parent ProgramFilesFolder and DefaultDir
                        // "APPDIR~1|My App" resolves to "Program Files\My App\". A path built
                        // below a root such as TARGETDIR starts with a backslash, which is trimmed
                        // here. Empty results, including aborted ones, are not stored.
                        sPath = sPath.TrimStart('\\');
                        m_msDirectoryPath[sKey] = sPath;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves sDirectory by recursing up Directory_Parent, appending each level's folder name
        /// with a trailing backslash to sPath, root first; the caller passes sPath in empty. The
        /// walk ends at a root key, at a key in m_msDirectoryFolderMap, at an entry with no parent,
        /// or at the nest limit.
        /// </summary>
        private void GetDefaultDirectoryValue(Microsoft.Deployment.WindowsInstaller.Database msiDatabase, ref string sPath, string sDirectory)
        {
            m_iNestLevel++;
            // The limit stops reference cycles such as A having parent B and B having parent A.
            // The path is emptied and a warning is logged, and callers up the chain see the
            // counter still at 100 and return, leaving sPath empty.
            if (m_iNestLevel >= 100)
            {
                sPath = string.Empty;
                EventLog.ReportWarning("Exceeded nesting level generating MSI fingerprint value.  A recently added MSI file may not be hashed correctly.");
                return;
            }
            // Root keys end the walk without adding any text.
            if ((sDirectory == "TARGETDIR") || (sDirectory == "SOURCEDIR") || (sDirectory == "SourceDir"))
            {
                return;
            }
            string sFolder = string.Empty;
            // A standard folder ends the walk with its fixed text, e.g. SystemFolder adds
            // "Windows\System32\", so its own Directory row and parents are never read.
            if (m_msDirectoryFolderMap.ContainsKey(sDirectory))
            {
                sFolder = m_msDirectoryFolderMap[sDirectory];
                sPath += sFolder;
                sPath += "\\";
                return;
            }
            string sQuery = "SELECT `Directory_Parent`,`DefaultDir` from Directory WHERE `Directory` = ?";
            using (View view = msiDatabase.OpenView(sQuery))
            {
                // The parameter record supplies the value for the ? in the WHERE clause; Directory
                // is the table's key, so at most one row is expected.
                view.Execute(new Record(sDirectory));
                foreach (Record record in view)
                {
                    String directoryParent = record.GetString(1);
                    // An entry naming itself as parent is treated as a root whose path comes from
                    // the Property of the same name. Any text gathered so far is discarded and
                    // replaced with that property value, or left empty when no such property
                    // exists.
                    if (directoryParent == sDirectory)
                    {
                        sPath = string.Empty;
                        record.Close();
                        sQuery = "SELECT `Value` FROM `Property` WHERE `Property` = ?";                        
                        using (View view2 = msiDatabase.OpenView(sQuery))
                        {
                            view2.Execute(new Record(sDirectory));
                            Record record2 = view2.FirstOrDefault();
                            if (record2 != null)
                            {
                                sPath += record2.GetString(1);
                                record2.Close();
                            }
                        }
                        continue;
                    }

                    // DefaultDir is cut to the part after the first ':' and then after the first
                    // '|'; e.g. "a:b|c" becomes "b|c" and then "c", while "Docs" is kept
                    // unchanged.
                    String sPathPart = record.GetString(2);
                    int iIndex = 0;
                    for (iIndex = 0; iIndex < sPathPart.Length && sPathPart[iIndex] != ':'; iIndex++)
                    {
                    }
                    if (iIndex < sPathPart.Length && sPathPart[iIndex] == ':')
                    {
                        sPathPart = sPathPart.Substring(iIndex + 1);
                    }
                    for (iIndex = 0; iIndex < sPathPart.Length && sPathPart[iIndex] != '|'; iIndex++)
                    {
                    }
                    if (iIndex < sPathPart.Length && sPathPart[iIndex] == '|')
                    {
                        sPathPart = sPathPart.Substring(iIndex + 1);
                    }

                    string sParentDirectory = directoryParent;
                    if (sParentDirectory.Length > 0)
                    {
                        // The parent is resolved first so that its text lands before this level's
                        // folder name in sPath.
                        GetDefaultDirectoryValue(msiDatabase, ref sPath, sParentDirectory);
                        if (m_iNestLevel >= 100)
                        {
                            return;
                        }
                    }
                    // A DefaultDir of "." adds no folder, so the entry resolves to its parent's
                    // path; the separator check avoids doubling the backslash a parent already
                    // appended.
                    if ((sPathPart[0] != '.') || (sPathPart.Length > 1))
                    {
                        if (!sPath.EndsWith("\\"))
                        {
                            sPath += "\\";
                        }
                        sPath += sPathPart;
                        sPath += "\\";
                    }
                }
            }
        }

        /// <summary>
        /// Maps each component to the resolved path of its Directory_; components with an empty key
        /// or directory, or whose directory has no stored path, get no entry and later hash as an
        /// empty string.
        /// </summary>
        private void GetComponentDirectories(Microsoft.Deployment.WindowsInstaller.Database msiDatabase)
        {
            using (View view = msiDatabase.OpenView("SELECT `Directory_`,`Component` from Component"))
            {
                foreach (Record record in view)
                {
                    string sDirectory = record.GetString(1);
                    if (sDirectory.Length > 0)
                    {
                        string sComponent = record.GetString(2);
                        if (sComponent.Length > 0)
                        {
                            string sDirectoryPath = string.Empty;
                            if (m_msDirectoryPath.ContainsKey(sDirectory))
                            {
                                sDirectoryPath = m_msDirectoryPath[sDirectory];
                                m_msComponentDirectory[sComponent] = sDirectoryPath;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records each SelfReg file's Cost text by file key; a package without a SelfReg table
        /// leaves the map untouched.
        /// </summary>
        private void GetSelfRegFiles(Microsoft.Deployment.WindowsInstaller.Database msiDatabase)
        {
            if (!msiDatabase.Tables.Contains("SelfReg"))
            {
                return;
            }
            using (View view = msiDatabase.OpenView("SELECT `File_`,`Cost` from SelfReg"))
            {
                foreach (Record record in view)
                {
                    string sFile = record.GetString(1);
                    if (sFile.Length > 0)
                    {
                        string sCost = record.GetString(2);
                        if (sCost.Length > 0)
                        {
                            m_msSelfReg[sFile] = sCost;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores each font title under its file key in m_msSelfReg, the map the File pass of
        /// GetTableHash consults, so a file listed in both SelfReg and Font keeps only the font
        /// title.
        /// </summary>
        private void GetFontFiles(Microsoft.Deployment.WindowsInstaller.Database msiDatabase)
        {
            if (!msiDatabase.Tables.Contains("Font"))
            {
                return;
            }
            using (View view = msiDatabase.OpenView("SELECT `File_`,`FontTitle` from Font"))
            {
                foreach (Record record in view)
                {
                    string sDirectory = record.GetString(1);
                    if (sDirectory.Length > 0)
                    {
                        string sFontTitle = record.GetString(2);
                        if (sFontTitle.Length > 0)
                        {
                            m_msSelfReg[sDirectory] = sFontTitle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the sum of per-row CRCs for one query, or 0 when the table is absent or empty.
        /// The column count, whether the table is File or Property, and which leading columns are
        /// path-mapped all come from parsing sQuery. Every query must therefore use backticked
        /// column names and end with a lowercase " from " followed by a bare table name.
        /// </summary>
        private uint GetTableHash(Microsoft.Deployment.WindowsInstaller.Database msiDatabase, string sQuery, int iDirOverride)
        {
            uint dwRetVal = 0;
            int iDirCount = 0;
            // Example: the File query names six backticked columns, so six fields are read per
            // row.
            int iFileColCount = GetColumnCount(sQuery);
            bool bFile = false;
            bool bProperty = false;
            // Matches on trailing text with a leading space, so MsiFileHash, IniFile and
            // RemoveFile are not treated as File.
            if (sQuery.Substring(sQuery.Length - 5) == " File")
            {
                bFile = true;
            }
            if (sQuery.Substring(sQuery.Length - 9) == " Property")
            {
                bProperty = true;
            }
            // A leading Component_ or DirProperty column is looked up in the component path map;
            // iDirOverride widens this to more leading columns.
            if (sQuery.Substring(0, 20) == "SELECT `Component_`,")
            {
                iDirCount = 1;
            }
            else if (sQuery.Substring(0, 21) == "SELECT `DirProperty`,")
            {
                iDirCount = 1;
            }
            if (iDirOverride > 0)
            {
                iDirCount = iDirOverride;
            }
            // The table name is the text after the last " from "; its presence is checked before
            // OpenView, and an absent table contributes 0.
            if (!msiDatabase.Tables.Contains(sQuery.Substring(sQuery.LastIndexOf(" from ") + 6)))
            {
                return dwRetVal;
            }
            using (View view = msiDatabase.OpenView(sQuery))
            {
                SoftwareManagement.Utilities.GenerateCrc crc = new SoftwareManagement.Utilities.GenerateCrc();
                // ASCIIEncoding turns non-ASCII characters into '?', so field text differing only
                // in such characters yields the same bytes.
                ASCIIEncoding encoding = new ASCIIEncoding();

                byte[] aByte = null;
                foreach (Record record in view)
                {
                    // Each row starts from UpdateCRC called with no data and then feeds the bytes
                    // of every column in order; empty fields add zero bytes but still pass through
                    // UpdateCRC.
                    uint nCRC = crc.UpdateCRC(null, (uint)0);
                    for (int i = 0; i < iFileColCount; i++)
                    {
                        string sField = record.GetString(i+1);
                        if (sField.Length > 0)
                        {
                            // A product identity property sets the row's CRC to 0 and stops
                            // reading its columns, so that row adds nothing to the sum.
                            if (bProperty && (i == 0))
                            {
                                if ((sField == "ProductName") || (sField == "ProductVersion") || (sField == "ProductCode"))
                                {
                                    nCRC = 0;
                                    break;
                                }
                            }
                            // The File key itself is never hashed; any SelfReg or font text stored
                            // for it is hashed instead, and the loop moves on to the next column.
                            if (bFile && (i == 0))
                            {
                                if (m_msSelfReg.ContainsKey(sField))
                                {
                                    string sSelfReg = m_msSelfReg[sField];
                                    aByte = encoding.GetBytes(sSelfReg);
                                    nCRC = crc.UpdateCRC(aByte, (uint)aByte.Length);
                                }
                                if (m_msFont.ContainsKey(sField))
                                {
                                    string sFont = m_msFont[sField];
                                    aByte = encoding.GetBytes(sFont);
                                    nCRC = crc.UpdateCRC(aByte, (uint)aByte.Length);
                                }
                                continue;
                            }
                            // Leading path-mapped columns, plus Component_ in the File table, are
                            // replaced by the component's resolved directory. A value absent from
                            // the map leaves the null set by TryGetValue, which is then hashed as
                            // an empty string.
                            if ((i < iDirCount) || ((i == 1) && bFile))
                            {
                                m_msComponentDirectory.TryGetValue(sField, out sField);
                                if (sField == null)
                                {
                                    sField = string.Empty;
                                }
                            }                            
                        }
                        aByte = encoding.GetBytes(sField);
                        nCRC = crc.UpdateCRC(aByte, (uint)aByte.Length);
                    }
                    // Summing makes the result independent of row order; it wraps modulo 2^32
                    // under the default unchecked arithmetic.
                    dwRetVal += nCRC;
                }
            }
            return dwRetVal;
        }

        /// <summary>
        /// Counts backticks and halves them; the unquoted table name after "from" adds none, so the
        /// result equals the number of selected columns.
        /// </summary>
        private static int GetColumnCount(string sQuery)
        {
            int iCount = 0;
            for (int i = 0; i < sQuery.Length; i++)
            {
                if (sQuery[i] == '`')
                {
                    iCount++;
                }
            }
            iCount = iCount / 2;
            return iCount;
        }

        /// <summary>
        /// Lowercase hex padded to eight digits, e.g. 255 appends "000000ff", so every group takes
        /// exactly eight characters.
        /// </summary>
        private static void AppendChecksum(uint dwChecksum, ref string sHash)
        {
            sHash += dwChecksum.ToString("x8");
        }
    }
}
