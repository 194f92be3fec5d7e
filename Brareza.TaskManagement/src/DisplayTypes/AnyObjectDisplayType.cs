/*
 * Describes a display type that accepts any value. It reports object as its framework type and as
 * its only source type. Convert hands the input back unchanged, so no value is rejected or
 * reshaped. The display name comes from this type's "typename" resource.
 */
using System;
using System.Resources;
using Brareza.DotNetLib;
using Brareza.NS.Utilities;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.DisplayTypes
{
    [GuidAttribute("74a23299-da43-40d2-96b4-c54fb64a5fb3")]
    public class AnyObjectDisplayType : BasePropertyDisplayType
    {
        static private readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(AnyObjectDisplayType));

        /// <summary>
        /// Parsed once when the type loads, so DisplayTypeItemGuid returns the same value on every
        /// call.
        /// </summary>
        static private readonly Guid _displayTypeItemGuid = new Guid("a8fba3a6-9cd2-44ad-8f7b-7270581aeb81");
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
                return typeof (object);
            }
        }

        public override Type[] CanConvertFrom
        {
            get
            {
                return new Type[] { typeof(object) };
            }
        }
        public AnyObjectDisplayType()
            : base()
        { }

        public override object Convert(object from)
        {
            return from;
        }
    }
}
