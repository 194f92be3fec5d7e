/*
 * Describes a display type whose values are bool, converted from int or string input. Convert
 * treats an int as a number and reads anything else as text. The display name comes from the
 * "typename" resource.
 */
using System;
using System.Resources;
using Brareza.DotNetLib;
using Brareza.NS.Utilities;
using Brareza.Common;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.DisplayTypes
{
    [GuidAttribute("33b77cb8-73d0-40d5-bbb1-5438176ebd7a")]
    public class BoolDisplayType : BasePropertyDisplayType
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(BoolDisplayType));

        static private readonly Guid _displayTypeItemGuid = new Guid("651b7ede-6bc6-4a8b-83ce-bc253a82bbf4");
        static public Guid DisplayTypeItemGuid
        {
            get { return _displayTypeItemGuid; }
        }

        public override string DisplayName
        {
            get
            {
                return _rm.GetString("typename");
            }
        }

        public override Type FrameworkType
        {
            get
            {
                return typeof(bool);
            }
        }

        public override Type[] CanConvertFrom
        {
            get
            {
                return new Type[] { typeof(int), typeof(string) };
            }
        }
        public BoolDisplayType(): base() { }

        public override object Convert(object from)
        {
            Boolean bReturn = false;
            if (from is int)
            {
                // An int follows the usual numeric rule: 0 gives false, while 1, -3 or any other
                // non-zero value gives true.
                bReturn = ((int)from != 0);
            }
            else
            {
                // Boolean.Parse accepts "True" or "false" in any letter case, with surrounding
                // white space. It throws FormatException for other text, such as "1" or "yes".
                bReturn = Boolean.Parse(from.ToString());
            }
            return bReturn;
        }

    }
}
