/*
 * Describes a display type whose values are int and which accepts string input. Convert relies on
 * System.Convert.ToInt32, and the display name comes from the "typename" resource.
 */
using System;
using Brareza.DotNetLib;
using Brareza.NS.Utilities;
using System.Resources;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.DisplayTypes
{
    [GuidAttribute("3f555442-6f5a-46a9-a4c4-8cb62e8d507b")]
    public class NumberDisplayType: BasePropertyDisplayType
    {
        static private readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(NumberDisplayType));

        public NumberDisplayType() : base() { }

        static public Guid DisplayTypeItemGuid
        {
            get
            {
                return new Guid("ef2aa1f2-841e-4623-971c-04a4e756f8f6");
            }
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
                return typeof (int);
            }
        }

        public override Type[] CanConvertFrom
        {
            get
            {
                return new Type[] { typeof(string) };
            }
        }
        public override object Convert(object from)
        {
            // A string is parsed with the current culture, so "42" gives 42 and a null input gives
            // 0. "4.5" throws FormatException, and "3000000000" throws OverflowException.
            return System.Convert.ToInt32(from);
        }
    }
}
