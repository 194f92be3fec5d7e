/*
 * Turns an msiexec-style command line into switch objects and writes a command line back out from
 * them. ParseString splits the text on '/' and offers each piece to every concrete MSISwitchBase
 * subclass found by reflection; the first one whose ProcessString accepts it is kept, and anything
 * else becomes MSISwitchUnknown. Text after a switch's argument is collected as properties, and
 * TRANSFORMS= values go to the transform list. Secondary switches (restart options, /t) then
 * attach as Child to a matching main switch, and the mode is taken from the main switches.
 * GetCommandLine rebuilds "msiexec.exe ..." from the main switches in parse order, and
 * SubstringParam is the tokenizer all the parsers share.
 */
namespace Brareza.SoftwareManagement.CommandLineUtility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using Brareza.SoftwareManagement.Utilities;

    public class MSICmdLineParserGenerator
    {
        /// <summary>
        /// Main switches in the order they were parsed. GetCommandLine writes them in this order,
        /// and MsiFilePath, MsiProductCode and GetSwitch search it from the front.
        /// </summary>
        private readonly List<MSISwitchBase> m_mainSwitches = new List<MSISwitchBase>();
        /// <summary>
        /// Restart options and /t switches. They reach the output only through the Child of a main
        /// switch after SearchMainswitch links them.
        /// </summary>
        private readonly List<MSISwitchBase> m_secondarySwitches = new List<MSISwitchBase>();

        /// <summary>
        /// Leftover text found after each switch's argument, with TRANSFORMS= tokens removed.
        /// Duplicates are dropped by exact string comparison, so " REBOOT=1" and "REBOOT=1" are
        /// both kept.
        /// </summary>
        private readonly IList<string> m_propertiesList = new List<string>();
        internal bool IsValid = true;

        /// <summary>
        /// Stays NotSet until ProcessSwitches or the Mode setter assigns it.
        /// </summary>
        private InstallMode m_mode = InstallMode.NotSet;
        /// <summary>
        /// .MST names taken from TRANSFORMS= properties and from the /t child of an advertise
        /// switch. Duplicates are kept. GetCommandLine writes them only in Advertise mode.
        /// </summary>
        private readonly List<string> m_lstTransfoms = new List<string>();

        internal List<string> LstTransfoms { get { return m_lstTransfoms; } }

        #region Command string specifiers

        /// <summary>
        /// Each key is tested with StartsWith against a piece whose '/' the split has already
        /// removed, e.g. "i C:\a.msi". The trailing space in A, I, PACKAGE, UNINSTALL and X means
        /// the key must be followed by a separator before its argument.
        /// </summary>
        internal const string SW_A = "A ";
        internal const string SW_UPDATE = "UPDATE";
        internal const string SW_I = "I ";
        internal const string SW_PACKAGE = "PACKAGE ";
        internal const string SW_UNINSTALL = "UNINSTALL ";
        internal const string SW_X = "X ";
        internal const string SW_J = "J";
        internal const string SW_F = "F";
        internal const string SW_P = "P";
        internal const string SW_Q = "Q";
        internal const string SW_QUIET = "QUIET";
        internal const string SW_PASSIVE = "PASSIVE";
        internal const string SW_FORCERESTART = "FORCERESTART";
        internal const string SW_PROMTRESTART = "PROMPTRESTART";
        internal const string SW_NORESTART = "NORESTART";


        /// <summary>
        /// Matched case-sensitively, by Contains and by ordinal IndexOf, in AddProperties.
        /// </summary>
        internal const string SW_TRANSFORMS = "TRANSFORMS=";

        #endregion

        public InstallMode Mode
        {
            get { return m_mode; }
            set
            {
                // Remove switches belonging to other MSI Modes.
                m_mainSwitches.RemoveAll(sw => sw.SituableMode != value && sw.SituableMode != InstallMode.NotSet && sw.SituableMode != InstallMode.Any);
                m_mode = value;
            }
        }

        #region MSI Switches

        internal string MsiFilePath
        {
            // SQT defect #222241
            get
            {
                // Returns the argument of the first path-carrying main switch whose mode equals
                // the current mode. That value is "" when the argument parsed as a GUID, and the
                // result is null in NotSet or Any mode or when no such switch exists.
                if (m_mode != InstallMode.NotSet && m_mode != InstallMode.Any)
                {
                    foreach (var msiSwitchBase in m_mainSwitches)
                    {
                        // SQT: need to exclude /uninstall command that can contain not only package guid as a param.
                        if (msiSwitchBase is MSISwitchWithPath && msiSwitchBase.SituableMode == m_mode)
                        {
                            return ((MSISwitchWithPath)msiSwitchBase).MsiPath;
                        }
                    }
                }
                return null;
            }
        }
        internal string MsiProductCode
        {
            // SQT defect #222241
            get
            {
                // Mirrors MsiFilePath but returns the braced GUID, which is "" when the argument
                // was a file path rather than a GUID.
                if (m_mode != InstallMode.NotSet && m_mode != InstallMode.Any)
                {
                    foreach (var msiSwitchBase in m_mainSwitches)
                    {
                        // SQT: need to exclude /uninstall command that can contain not only package guid as a param.
                        if (msiSwitchBase is MSISwitchWithPath && msiSwitchBase.SituableMode == m_mode)
                        {
                            return ((MSISwitchWithPath)msiSwitchBase).MSIGuid;
                        }
                    }
                }
                return null;
            }
        }

        #endregion

        #region Internal Abstract classes

        /// <summary>
        /// Each subclass recognises one kind of '/'-separated piece. ProcessString fills its
        /// fields, Level and SituableMode, and reports through pos the index just past its argument
        /// (or -1). GetCommandLine writes the switch back out. Child links a secondary switch to
        /// the main switch that prints it.
        /// </summary>
        internal abstract class MSISwitchBase
        {
            protected internal SwitchLevel Level;
            protected internal MSISwitchBase Child;
            protected internal InstallMode SituableMode = InstallMode.NotSet;

            /// <summary>
            /// Processes the string corresponding to itself.
            /// </summary>
            /// <param name="switch">The command string.</param>
            /// <param name="pos">The position.</param>
            /// <returns>bool indicating the sucessful process</returns>
            protected internal abstract bool ProcessString(ref string @switch, out int pos);
            /// <summary>
            /// Returns the switch text without its leading separator space; null means nothing is
            /// appended.
            /// </summary>
            internal abstract string GetCommandLine();

            private static IEnumerable<Type> GetAllChildClasses()
            {
                // Every subclass of MSISwitchBase in the executing assembly is returned, including
                // the nested classes here. Abstract ones are filtered out by the caller.
                // Candidates are tried in the order Assembly.GetTypes yields them.
                var assembly = Assembly.GetExecutingAssembly();
                var childTypes = from t in assembly.GetTypes()
                                 where t.IsSubclassOf(typeof(MSISwitchBase))
                                 select t;

                return childTypes;
            }

            /// <summary>
            /// Creates a fresh instance of each candidate and stops at the first whose
            /// ProcessString returns true. If none accepts the piece, an MSISwitchUnknown is
            /// returned. For example, "i C:\a.msi REBOOT=1" is accepted by MSISwitchInstall with
            /// pos 10, so properties becomes " REBOOT=1".
            /// </summary>
            protected internal static T ParseString<T>(ref String @switch, out String properties)
                where T : MSISwitchBase
            {
                properties = null;

                T returnValue = default(T);
                int pos = -1;
                foreach (var typeOfchild in GetAllChildClasses())
                {
                    if (!typeOfchild.IsAbstract && typeOfchild != typeof(MSISwitchUnknown))
                    {
                        returnValue = (T)Activator.CreateInstance(typeOfchild);
                        if (returnValue.ProcessString(ref @switch, out pos)) break;
                        returnValue = default(T);
                    }
                }
                if (returnValue == null)
                {
                    returnValue = (T)Activator.CreateInstance(typeof(MSISwitchUnknown));
                }
                // pos comes from the last ProcessString call made. When it is -1 or at the end of
                // the piece, properties stays null.
                if (pos >= 0 && pos < @switch.Length)
                {
                    properties = @switch.Substring(pos);
                }

                return returnValue;
            }

            /// <summary>
            /// The default does nothing. MSISwitchUIChild and MSISwitchTransform override it to
            /// attach themselves as Child.
            /// </summary>
            internal virtual void SearchMainswitch(List<MSISwitchBase> mainSwitches)
            {
            }
        }

        // DEFECT #221965
        private class MSISwitchUnknown : MSISwitchBase
        {
            /// <summary>
            /// The loop in ParseString skips this type, so this ProcessString is not reached from
            /// there. The type serves as the fallback instance, and its null command line makes
            /// StringBuilder.Append add nothing.
            /// </summary>
            protected internal override bool ProcessString(ref string @switch, out int pos)
            {
                pos = @switch.IndexOf(' ');
                return false;
            }

            internal override string GetCommandLine()
            {
                return null;
            }
        }
        internal abstract class MSISwitchWithPath : MSISwitchBase
        {
            /// <summary>
            /// Set when the argument parsed as a GUID, so GetCommandLine writes MSIGuid instead of
            /// MsiPath.
            /// </summary>
            internal bool UseProductCode;
            internal string MSIGuid = "";
            internal string MsiPath = "";

            protected MSISwitchWithPath()
            {
                Level = SwitchLevel.Main;
            }

            /// <summary>
            /// The argument is the token after the first space of the piece, and pos is overwritten
            /// with its stop index. An empty or unclosed-quote token returns false, which makes the
            /// whole switch unrecognised.
            /// </summary>
            protected bool SetPath(ref string path, ref int pos)
            {
                string msipath = SubstringParam(ref path, path.IndexOf(' '), out pos);
                if (String.IsNullOrEmpty(msipath))
                {
                    return false;
                }

                // Either MsiPath or MSIGuid ends up non-empty; a parsed GUID leaves MsiPath "".
                SetMsiPathPackageGuid(msipath, ref MsiPath, ref MSIGuid);
                if (String.IsNullOrEmpty(MsiPath))
                {
                    UseProductCode = true;
                }
                return true;
            }

        }

        #endregion

        internal class MSISwitchInstall : MSISwitchWithPath
        {
            /// <summary>
            /// Written back as the key, so the output follows the flag setters rather than the
            /// parsed text's casing.
            /// </summary>
            private String m_key = "/i ";
            private bool m_isNetworkInstall;
            public bool IsNetworkInstall
            {
                get
                {
                    return m_isNetworkInstall;
                }
                set
                {
                    // Both setters share m_key, so the last one assigned wins, and setting either
                    // to false resets the key to "/i ".
                    m_key = value ? "/a " : "/i ";
                    m_isNetworkInstall = value;
                }
            }

            private bool m_isPackage;
            public bool IsPackageInstall
            {
                get
                {
                    return m_isPackage;
                }
                set
                {
                    m_key = value ? "/package " : "/i ";
                    m_isPackage = value;
                }
            }

            protected internal override bool ProcessString(ref String @switch, out int pos)
            {
                // Level - indicates position of switch in mainswitch-secondary switch hierarchy
                Level = SwitchLevel.Main;
                SituableMode = InstallMode.Install;
                pos = -1;

                if (@switch.StartsWith(SW_A, StringComparison.OrdinalIgnoreCase) ||
                    @switch.StartsWith(SW_I, StringComparison.OrdinalIgnoreCase) ||
                    @switch.StartsWith(SW_PACKAGE, StringComparison.OrdinalIgnoreCase))
                {
                    // "a " gives "/a", "package " gives "/package", and "i " keeps "/i". All three
                    // report Install mode.
                    if (@switch.StartsWith(SW_A, StringComparison.OrdinalIgnoreCase)) IsNetworkInstall = true;
                    if (@switch.StartsWith(SW_PACKAGE, StringComparison.OrdinalIgnoreCase)) IsPackageInstall = true;
                    return (SetPath(ref @switch, ref pos));
                }
                return false;
            }

            internal override string GetCommandLine()
            {
                return m_key + (UseProductCode ? MSIGuid : MsiPath);
            }
        }

        internal class MSISwitchPatch : MSISwitchBase
        {
            private String m_param;
            private String m_key;

            protected internal override bool ProcessString(ref String @switch, out int pos)
            {
                // Level - indicates position of switch in mainswitch-secondaryswitch hierarchy
                Level = SwitchLevel.Main;
                SituableMode = InstallMode.Install;
                // The first token must equal "P" or "UPDATE" exactly, ignoring case; e.g. "update
                // C:\x.msp" gives m_key "/update".
                string key = SubstringParam(ref @switch, 0, out pos);
                if (key.Equals(SW_P, StringComparison.OrdinalIgnoreCase) || key.Equals(SW_UPDATE, StringComparison.OrdinalIgnoreCase))
                {
                    this.m_key = "/" + key.ToLower();
                    m_param = SubstringParam(ref @switch, @switch.IndexOf(' '), out pos);
                    // Trailing quotes are trimmed only for this test, so "\"C:\\x.msp\"" passes
                    // while m_param keeps its quotes for output.
                    if (!String.IsNullOrEmpty(m_param) && m_param.TrimEnd('"').ToUpper().EndsWith(".MSP")) // SQT
                    {
                        return true;
                    }
                }
                return false;
            }

            internal override string GetCommandLine()
            {
                return m_key + " " + m_param;
            }
        }
        internal class MSISwitchUninstall : MSISwitchWithPath
        {
            protected internal override bool ProcessString(ref String @switch, out int pos)
            {
                // Level - indicates position of switch in mainswitch-secondaryswitch hierarchy
                Level = SwitchLevel.Main;
                SituableMode = InstallMode.Uninstall;
                pos = -1;
                // Both "x " and "uninstall " are accepted, and SetPath must also find an argument.
                return (@switch.StartsWith(SW_X, StringComparison.OrdinalIgnoreCase) || @switch.StartsWith(SW_UNINSTALL, StringComparison.OrdinalIgnoreCase)) && SetPath(ref @switch, ref pos);
            }
            internal override string GetCommandLine()
            {
                // Writes "/x" whichever of the two keys was parsed.
                return "/x " + (UseProductCode ? MSIGuid : MsiPath);
            }
        }
        internal class MSISwitchAdverts : MSISwitchWithPath
        {
            internal bool IsAdvertiseUser;
            protected internal override bool ProcessString(ref String @switch, out int pos)
            {
                // Level - indicates position of switch in mainswitch-secondarye switch hierarchy
                Level = SwitchLevel.Main;
                SituableMode = InstallMode.Advertise;
                // The key is the whole first token uppercased. "J" and "JM" mean per-machine, and
                // "JU" means per-user; anything else is rejected.
                string key = SubstringParam(ref @switch, 0, out pos).ToUpper();
                pos = -1;
                if (key == "J" || key == "JM")
                {
                    IsAdvertiseUser = false;
                }
                else if (key == "JU")
                {
                    IsAdvertiseUser = true;
                }
                else
                {
                    return false;
                }

                return (SetPath(ref @switch, ref pos));
            }

            internal string GetTransforms()
            {
                // A Child is present only after MSISwitchTransform.SearchMainswitch attached a /t
                // switch to this instance.
                MSISwitchTransform transChild = Child as MSISwitchTransform;
                if (transChild == null) return null;
                return transChild.Files;
            }

            internal override string GetCommandLine()
            {
                // Example: "jm {guid}" with a /t child gives "/jm {guid} /t a.mst".
                return (this.IsAdvertiseUser ? "/ju " : "/jm ") + (this.UseProductCode ? MSIGuid : MsiPath) + (Child != null ? " " + Child.GetCommandLine() : null);
            }
        }

        internal class MSISwitchRepair : MSISwitchWithPath
        {
            /// <summary>
            /// Keeps its default RepairP when the parsed letters contain none of P, O, E, D, C, A.
            /// </summary>
            internal RepairOptions RepairOne;
            internal string RepFlags;

            /// <summary>
            /// Enum.GetValues returns these in value order, so when several repair letters are
            /// given, the one listed first here is chosen.
            /// </summary>
            internal enum RepairOptions
            {
                [Helpers.StringValue("P")] RepairP = 0,
                [Helpers.StringValue("O")] RepairO = 1,
                [Helpers.StringValue("E")] RepairE = 2,
                [Helpers.StringValue("D")] RepairD = 3,
                [Helpers.StringValue("C")] RepairC = 4,
                [Helpers.StringValue("A")] RepairA = 5
            } ;

            protected internal override bool ProcessString(ref String @switch, out int pos)
            {
                // Level - indicates position of switch in mainswitch-secondarye switch hierarchy
                Level = SwitchLevel.Main;
                SituableMode = InstallMode.Repair;
                string key = SubstringParam(ref @switch, 0, out pos).ToUpper();
                pos = -1;
                // Example: "famus C:\a.msi" gives key "FAMUS" and validKeys "AMUS". RepairOne is
                // RepairA and RepFlags is "MUS", so the output is "/famus C:\a.msi". With
                // "fpecms", P is picked, RepFlags is "MS" and the output is "/fpms".
                if (key.StartsWith(SW_F))
                {
                    string validKeys = GetValidParam(ref key);
                    if (validKeys == null) return false;
                    RepairOptions[] names = (RepairOptions[])Enum.GetValues(typeof(RepairOptions));
                    foreach (RepairOptions name in names)
                    {
                        if (validKeys.Contains(Brareza.SoftwareManagement.Utilities.Helpers.GetStringValue(name)))
                        {
                            RepairOne = name;
                            break;
                        }
                    }

                    char[] repFlags = { 'U', 'M', 'S', 'V' };
                    // Intersect keeps the first-seen order and drops repeated letters.
                    this.RepFlags = new String(validKeys.Intersect(repFlags).ToArray());

                    return SetPath(ref @switch, ref pos);
                }
                return false;
            }

            private static string GetValidParam(ref string strSwitch)
            {
                // Returning null lets "/forcerestart" fall through to MSISwitchUIChild instead of
                // being read as a repair switch.
                if (strSwitch == SW_FORCERESTART) return null; // FORCERESTART overlap with F param. Skip it.

                char[] possibleParams = { 'A', 'C', 'D', 'E', 'M', 'O', 'P', 'S', 'U', 'V' };
                int spaceIndex = strSwitch.IndexOf(' ');
                if (spaceIndex == -1) spaceIndex = strSwitch.Length;
                // The key is a single token without spaces, so this takes every character after
                // the leading F.
                char[] pars = strSwitch.Substring(1, spaceIndex - 1).ToCharArray();
                return new String(pars.Intersect(possibleParams).ToArray());
            }

            internal override string GetCommandLine()
            {
                // Only one repair letter is written, followed by the U, M, S, V flags in parsed
                // order.
                return "/f" + Helpers.GetStringValue(RepairOne).ToLower() + this.RepFlags.ToLower() + " " + (this.UseProductCode ? MSIGuid : MsiPath);
            }
        }

        internal class MSISwitchUI : MSISwitchBase
        {
            internal enum QMode
            {
                Q,
                Quiet,
                Passive
            } ;

            internal enum QPossib
            {
                [Helpers.StringValue("QN")] N = 0x01,
                [Helpers.StringValue("QR")] R = 0x03,
                [Helpers.StringValue("QF")] F = 0x05,
                [Helpers.StringValue("QN+")] N2 = 0x07,
                [Helpers.StringValue("QB")] B = 0x02,
                [Helpers.StringValue("QB+")] B2 = 0x04,
                [Helpers.StringValue("QB-")] B3 = 0x06,
            } ;

            internal QMode Mode;
            /// <summary>
            /// Mode keeps its first member, Q, by default, so a switch that matched a Q form is
            /// written through Qchars.
            /// </summary>
            internal QPossib Qchars = QPossib.N;
            internal bool IsCancleButtonHide;

            protected internal override bool ProcessString(ref string @switch, out int pos)
            {
                // Level - indicates position of switch in mainswitch-secondary switch hierarchy
                Level = SwitchLevel.Main;
                SituableMode = InstallMode.Any;
                pos = -1;
                // Covers /q forms and /passive. /quiet is also caught because it starts with Q.
                if (@switch.StartsWith(SW_Q, StringComparison.OrdinalIgnoreCase) ||
                    @switch.StartsWith(SW_PASSIVE, StringComparison.OrdinalIgnoreCase))
                {
                    string parameter = SubstringParam(ref @switch, 0, out pos).ToUpper();

                    if (parameter == SW_PASSIVE)
                    {
                        Mode = QMode.Passive;
                        return true;
                    }
                    if (parameter == SW_QUIET)
                    {
                        Mode = QMode.Quiet;
                        return true;
                    }

                    // Example: "qb-!" sets IsCancleButtonHide, trims to "QB-", and matches B3. A
                    // bare "Q" equals none of the listed strings, so ProcessString returns false
                    // for it.
                    var names = (QPossib[])Enum.GetValues(typeof(QPossib));
                    if (parameter.EndsWith("!", StringComparison.Ordinal))
                    {
                        IsCancleButtonHide = true;
                        parameter = parameter.TrimEnd('!');
                    }
                    foreach (var name in from qPossib in names
                                         where parameter == Helpers.GetStringValue(qPossib)
                                         select qPossib)
                    {
                        Qchars = name;
                        return true;
                    }
                }
                return false;
            }

            internal string GetSecondaryString()
            {
                // The Child of a UI switch is set by MSISwitchUIChild.SearchMainswitch, which
                // makes the cast hold for that link.
                return Child != null ? ((MSISwitchUIChild)Child).Mode : null;
            }

            internal override string GetCommandLine()
            {
                // Mode keeps its default Q unless PASSIVE or QUIET was read. Each mode writes its
                // restart child.
                switch (Mode)
                {
                    case QMode.Q:
                        // Example: Qchars B3 with the flag set and a /norestart child gives "/qb-!
                        // /norestart".
                        return "/" + Helpers.GetStringValue(Qchars).ToLower() + (IsCancleButtonHide ? "!" : "") + (Child != null ? " " + Child.GetCommandLine() : "");
                    case QMode.Passive:
                        return "/" + SW_PASSIVE.ToLower() + (Child != null ? " " + Child.GetCommandLine() : "");
                    case QMode.Quiet:
                        return "/" + SW_QUIET.ToLower() + (Child != null ? " " + Child.GetCommandLine() : "");
                    default:
                        return "";
                }
            }
        }

        internal class MSISwitchUIChild : MSISwitchBase
        {
            internal string Mode;

            protected internal override bool ProcessString(ref string @switch, out int pos)
            {
                // Level - indicates position of switch in mainswitch-secondary switch hierarchy
                Level = SwitchLevel.Secondary;
                SituableMode = InstallMode.Any;
                string parameter = SubstringParam(ref @switch, 0, out pos).ToUpper();
                // The whole token must be one of the three restart keys; "FORCERESTART" is the key
                // MSISwitchRepair turns away.
                if (parameter == SW_FORCERESTART || parameter == SW_NORESTART || parameter == SW_PROMTRESTART)
                {
                    Mode = parameter;
                    return true;
                }
                return false;
            }

            internal override void SearchMainswitch(List<MSISwitchBase> mainSwitches)
            {
                // Attaches to the first main switch of exactly type MSISwitchUI. Without one, the
                // restart option is never written.
                foreach (MSISwitchBase msiSwitchBase in mainSwitches)
                {
                    if (msiSwitchBase.GetType() == typeof(MSISwitchUI))
                    {
                        msiSwitchBase.Child = this;
                        break;
                    }
                }
            }

            internal override string GetCommandLine()
            {
                return "/" + Mode.ToLower();
            }
        }

        internal class MSISwitchLog : MSISwitchBase
        {
            /// <summary>
            /// 'L' is not in this set, so the key letter itself drops out of LogString.
            /// </summary>
            private readonly char[] m_validChars = { '*', 'V', '+', '!', 'I', 'W', 'A', 'R', 'U', 'C', 'M', 'O', 'P', 'E' };

            internal string LogFile;
            internal string LogString;

            protected internal override bool ProcessString(ref String @switch, out int pos)
            {
                // Level - indicates position of switch in mainswitch-secondarye switch hierarchy
                Level = SwitchLevel.Main;
                SituableMode = InstallMode.Any;
                string parameter = SubstringParam(ref @switch, 0, out pos).ToUpper();
                if (parameter.StartsWith("L"))
                {
                    // Example: "l*v C:\log.txt" gives LogString "*V". "log" is kept whole as
                    // "LOG".
                    LogString = parameter == "LOG" ? "LOG" : new String(parameter.ToCharArray().Intersect(m_validChars).ToArray());

                    int pos2;
                    // The file is the token after the key token. If none exists, LogFile is "" and
                    // pos ends as -1.
                    LogFile = SubstringParam(ref @switch, pos, out pos2);
                    int tndx = LogFile.IndexOf('=');
                    // A following token such as "REBOOT=1" with an uppercase letter before '=' is
                    // treated as a property. LogFile is cleared and pos stays after the key, so
                    // that text goes to AddProperties.
                    if (tndx > 1)
                    {
                        String sectionName = LogFile.Substring(0, tndx);
                        if (Regex.IsMatch(sectionName, @"[A-Z]"))
                        {
                            LogFile = "";
                            return true;
                        }
                    }
                    pos = pos2;
                    return true;
                }
                return false;
            }

            internal override string GetCommandLine()
            {
                // Example: LogString "*V" and LogFile "C:\log.txt" give "/l*v C:\log.txt".
                return "/" + (LogString == "LOG" ? LogString.ToLower() : "l" + LogString.ToLower()) + " " + LogFile;
            }

            internal string GetSecondaryString()
            {
                return Child != null ? ((MSISwitchUIChild)Child).Mode : null;
            }
        }

        internal class MSISwitchTransform : MSISwitchBase
        {
            internal string Files;

            protected internal override bool ProcessString(ref string @switch, out int pos)
            {
                // Level - indicates position of switch in mainswitch-secondary switch hierarchy
                Level = SwitchLevel.Secondary;
                SituableMode = InstallMode.Advertise;
                pos = -1;
                if (@switch.StartsWith("T ", StringComparison.OrdinalIgnoreCase))
                {
                    // The token search starts at the space after "t", so Files is the first token
                    // after it, e.g. "a.mst;b.mst".
                    Files = SubstringParam(ref @switch, 1, out pos);
                    if (!String.IsNullOrEmpty(Files)) return true;
                }
                return false;
            }

            internal override void SearchMainswitch(List<MSISwitchBase> mainSwitches)
            {
                // Attaches to the first main switch of exactly type MSISwitchAdverts.
                // ProcessSwitches later reads Files through GetTransforms.
                foreach (MSISwitchBase msiSwitchBase in mainSwitches)
                {
                    if (msiSwitchBase.GetType() == typeof(MSISwitchAdverts))
                    {
                        msiSwitchBase.Child = this;
                        break;
                    }
                }
            }
            internal void PutFiles(IEnumerable<string> lst)
            {
                // Replaces Files: null gives null, an empty list gives "", and ["a.mst","b.mst"]
                // gives "a.mst;b.mst".
                Files = lst != null ? lst.Aggregate("", (current, lstTransfom) => current + lstTransfom + ";").TrimEnd(';') : null;
            }

            internal override string GetCommandLine()
            {
                // null here makes MSISwitchAdverts write its argument followed by a lone space.
                return string.IsNullOrEmpty(Files) ? null : "/t " + Files;
            }
        }

        #region Main body

        internal T GetSwitch<T>() where T : MSISwitchBase
        {
            // Compares exact runtime types, so a derived type does not match T.
            return m_mainSwitches.Where(msiSwitchBase => msiSwitchBase.GetType() == typeof(T)).Cast<T>().FirstOrDefault();
        }

        internal void AddSwitch(MSISwitchBase sw)
        {
            // Only routes by Level. Unlike ParseString, nothing calls SearchMainswitch here, so an
            // added secondary switch is not linked to a parent.
            if (sw.Level == SwitchLevel.Main)
            {
                m_mainSwitches.Add(sw);
                return;
            }
            m_secondarySwitches.Add(sw);
        }

        /// <summary>
        /// Gets the command line.
        /// </summary>
        /// <returns>Returns the command line needed to install MSI at silent mode.</returns>
        public String GetCommandLine()
        {
            // Each main switch is followed by a space, and the final Trim removes the last one.
            // Secondary switches appear only through their parent, and the collected properties
            // are not written here.
            var sb = new StringBuilder();
            sb.Append("msiexec.exe ");
            foreach (var sw in m_mainSwitches)
            {
                sb.Append(sw.GetCommandLine());
                sb.Append(" ");
            }
            if (Mode == InstallMode.Advertise && m_lstTransfoms.Count > 0)
            {
                // Example: Advertise mode with ["a.mst","b.mst"] appends "TRANSFORMS=a.mst;b.mst".
                sb.Append(SW_TRANSFORMS + GetTransformString());
            }
            return sb.ToString().Trim();
        }
        private string GetTransformString()
        {
            // Joins the list with ';' separators and trims the trailing one.
            string strTransform = LstTransfoms.Aggregate("", (current, lstTransfom) => current + lstTransfom + ";");
            return strTransform.TrimEnd(';');
        }

        public static MSICmdLineParserGenerator ParseString(string commandLine)
        {
            // Null or empty input yields null rather than an empty instance.
            if (string.IsNullOrEmpty(commandLine)) return null;
            var returnMSI = new MSICmdLineParserGenerator();

            // Example: "msiexec /i C:\a.msi /qn" splits into "msiexec ", "i C:\a.msi " and "qn".
            // Empty pieces from "//" or a leading '/' are skipped.
            string[] args = commandLine.Split('/');
            for (int i = 0; i < args.Length; i++)
            {
                if (!string.IsNullOrEmpty(args[i]))
                {
                    string properties;
                    MSISwitchBase sw = MSISwitchBase.ParseString<MSISwitchBase>(ref args[i], out properties);

                    if (sw.Level == SwitchLevel.Main)
                    {
                        returnMSI.m_mainSwitches.Add(sw);
                    }
                    else
                    {
                        returnMSI.m_secondarySwitches.Add(sw);
                    }

                    // Runs for every piece, so text after an unrecognised switch is also gathered.
                    returnMSI.AddProperties(properties);
                }
            }

            // Linking has to wait until all pieces are parsed, because a restart option may come
            // before the /q switch it belongs to.
            foreach (var msiSwitchBase in returnMSI.m_secondarySwitches)
            {
                msiSwitchBase.SearchMainswitch(returnMSI.m_mainSwitches);
            }

            // Mode is set only after all switches exist, because the first main switch in the list
            // with a concrete mode decides it.
            ProcessSwitches(returnMSI);

            return returnMSI;
        }

        private static void ProcessSwitches(MSICmdLineParserGenerator msiCmdLine)
        {
            foreach (var sw in msiCmdLine.m_mainSwitches)
            {
                // Only the first main switch with a concrete mode sets the mode; later main
                // switches never change it once it is set.
                if ((msiCmdLine.m_mode == InstallMode.NotSet || msiCmdLine.m_mode == InstallMode.Any) && sw.SituableMode != InstallMode.NotSet)
                {
                    msiCmdLine.m_mode = sw.SituableMode;
                    // We need to check transforms for an installation through advertisement. 
                    if (sw.GetType() == typeof(MSISwitchAdverts))
                    {
                        // Transforms come from the advertise switch's /t child; "" adds nothing to
                        // the list.
                        msiCmdLine.TransformsPropertyParsing(((MSISwitchAdverts)sw).GetTransforms() ?? "");
                    }
                }
            }
        }

        /// <summary>
        /// Parse remained string, to extract MSI attributes.
        /// </summary>
        /// <param name="property">remained not parsed command string</param>
        private void AddProperties(string property)
        {
            // Example: " REBOOT=1 TRANSFORMS=a.mst;b.mst" yields a.mst and b.mst in the transform
            // list, then the recursive call stores " REBOOT=1 ".
            if (string.IsNullOrEmpty(property))
                return;

            if (property.Contains(SW_TRANSFORMS))
            {
                int pos;
                // The token starts at "TRANSFORMS=" and ends at the next space, because its first
                // character is not a quote.
                var transformsString = SubstringParam(ref property, property.IndexOf(SW_TRANSFORMS, StringComparison.Ordinal), out pos);
                if (!string.IsNullOrEmpty(transformsString))
                {
                    TransformsPropertyParsing(transformsString); // Parse found part of command to transforms
                    // Replace removes every copy of this token, so each recursion has fewer
                    // TRANSFORMS= tokens and the recursion ends.
                    property = property.Replace(transformsString, ""); // remove transforms from command string
                    AddProperties(property);
                    return;
                }
            }

            if (!m_propertiesList.Contains(property))
            {
                m_propertiesList.Add(property);
            }
        }

        private void TransformsPropertyParsing(string property)
        {
            // Removes every "TRANSFORMS=" and any run of leading or trailing quotes. Entries not
            // ending in .MST (case-insensitive) are dropped, and kept names are appended after
            // what is already in the list.
            property = property.Replace(SW_TRANSFORMS, "");
            property = property.TrimStart('"').TrimEnd('"');
            string[] files = property.Split(';');
            foreach (var trimmedFile in from file in files
                                            let trimmedFile = file.Trim()
                                            where trimmedFile.EndsWith(".MST", StringComparison.OrdinalIgnoreCase)
                                            select trimmedFile)
            {
                LstTransfoms.Add(trimmedFile);
            }
        }

        /// <summary>
        /// Substrings the param.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="stopIndex">The stop index.</param>
        /// <param name="cmdLine">The command.</param>
        /// <returns>returns Substring parameter (for example MSI path or product code).</returns>
        protected static string SubstringParam(ref String cmdLine, int startIndex, out int stopIndex)
        {
            // Skips spaces from startIndex and returns the next token: up to the next space, or
            // through the matching quote with both quotes included when it starts with '"'.
            // stopIndex is the index just past the token, or -1 when the token reaches the end or
            // nothing was found.
            bool separatorChar = false, isQuote = false;
            stopIndex = 0;

            // Watch out!
            if (string.IsNullOrEmpty(cmdLine) || startIndex < 0 || startIndex > cmdLine.Length)
            {
                stopIndex = -1;
                return "";
            }

            int rightEdge = cmdLine.Length - startIndex;
            char[] chars = cmdLine.ToCharArray(startIndex, rightEdge);
            int startChar = 0, i;

            // Search.
            for (i = 0; i < rightEdge; i++)
            {
                char curChar = chars[i];

                // (1) Check if we are searching for beginning.
                if (!separatorChar && curChar != ' ')
                {
                    separatorChar = true;
                    startChar = i + startIndex;

                    if (curChar == '"')
                        isQuote = true;
                }

                // (2) Check if we are searching for ending.
                else if (separatorChar)
                {
                    if ((curChar == ' ') && (!isQuote))
                    {
                        // Steps back so that i is the last token character and the stop index
                        // lands on the separating space.
                        i--;
                        break;
                    }

                    if ((curChar == '"') && (isQuote))
                    {
                        isQuote = false;
                        // No step back here, so the closing quote stays inside the token.
                        break;
                    }
                }
            }

            // ?) See if anything bad happened or EOL string.
            if ((!separatorChar) || (isQuote))
            {
                stopIndex = -1;
                return "";
            }

            // Ok, now remove it.
            // special Case: last char of string !!!
            stopIndex = i + startIndex + 1;
            int subStringLength = stopIndex - startChar;

            // The loop ran off the end, so i is one past the last character. Example: "i C:\a.msi"
            // gives i 9, length 9-1=8, and stopIndex -1.
            if (i >= rightEdge)
            {
                subStringLength--;
                stopIndex = -1;
            }
            return cmdLine.Substring(startChar, subStringLength);
        }

        // SQT defect #222241
        private static void SetMsiPathPackageGuid(string cmdLine, ref string msiPath, ref string packageGuid)
        {
            packageGuid = "";
            msiPath = "";

            if (string.IsNullOrEmpty(cmdLine)) return;
            try
            {
                // Surrounding quotes are stripped before parsing. A success stores the braced "B"
                // form with lowercase hex and leaves msiPath "".
                packageGuid = new Guid(cmdLine.TrimStart('"').TrimEnd('"')).ToString("B");
            }
            catch (FormatException) { msiPath = cmdLine; }
            catch (OverflowException) { msiPath = cmdLine; }
        }
        #endregion
    }
}
