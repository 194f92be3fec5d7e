/*
 * Gives each command line kind a fixed Guid and maps each one back to a lowercase name.
 */
using System;

namespace Brareza.SoftwareManagement.Constants
{
    public static class CommandLineTypes
    {
        public static readonly Guid Install = new Guid("FA0D9F0F-14F3-4851-8BFC-EE56D2B11B0E");
        public static readonly Guid Uninstall = new Guid("FE0E12ED-1112-4b2c-923C-4525418C1A62");
        public static readonly Guid Upgrade = new Guid("27493ABB-4540-4dc0-817F-EC1A2A9EFC5A");
        public static readonly Guid Unarchive = new Guid("8B35EB8A-E255-4ad8-A363-77DA071016FE");
        public static readonly Guid Uncompress = new Guid("C153DCDA-E2A9-4f30-B4B3-0089F35A3597");
        public static readonly Guid Repair = new Guid("D7EB3F37-DB9A-4851-AA52-67BE6FFB5B7B");
        public static readonly Guid Custom = new Guid("6B0B29E5-6240-4839-8694-CFA0ADA460F0");


        /// <summary>
        /// Compares the Guid with each of the seven constants in turn and returns the first match's
        /// name. For example, passing Repair returns "repair". Any other Guid, including
        /// Guid.Empty, matches nothing and falls through to the end.
        /// </summary>
        public static string TypeToString(Guid cmdType)
        {
            if (cmdType == Install)
            {
                return "install";
            }
            else if (cmdType == Uninstall)
            {
                return "uninstall";
            }
            else if (cmdType == Upgrade)
            {
                return "upgrade";
            }
            else if (cmdType == Repair)
            {
                return "repair";
            }
            else if (cmdType == Custom)
            {
                return "custom";
            }
            else if (cmdType == Unarchive)
            {
                return "unarchive";
            }
            else if (cmdType == Uncompress)
            {
                return "uncompress";
            }
            // An unknown type yields an empty string instead of an exception, so callers must
            // treat "" as unrecognised.
            return "";
        }
    }
}
