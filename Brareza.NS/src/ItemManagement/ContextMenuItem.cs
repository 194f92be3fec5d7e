/*
 * Represents one leaf entry of a context menu: a record of guid, display name, data, target kind,
 * enabled flag, target name and post data, all fixed at construction. The main constructor
 * validates the guid and derives a default target name; the other constructors chain to it and
 * then overwrite the post data or the target name. Separators are ordinary items whose target is
 * Separator, which ContextMenu's purge passes recognize. ToXml writes one empty contextMenuItem
 * element with every value as an attribute, and writes nothing for a disabled item.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ItemManagement
{
    /// <summary>
    /// Used when defining context menu items
    /// </summary>
    [Serializable]
    [Guid("39cb92d6-abe2-4aee-83f3-16a732c26109")]
    public class ContextMenuItem : IContextMenuBase2
    {
        internal static readonly Guid HierarchyPropertiesMenuGuid = new Guid("{1E9B2C52-FE40-4062-9F5A-383AF80865DE}");
        internal static readonly Guid ReplicateNowMenuGuid = new Guid("{A571C82C-6190-4903-AE7D-D7F3885B8137}");
        internal static readonly Guid FolderHierarchyMenuGuid = new Guid("{D6C2BD9F-9FC2-4C41-A8A7-D27FBBEF6339}");

        // This is how the UI represented separators
        internal static readonly Guid LegacySeparatorGuid = new Guid("{DA98471B-919C-4d48-9E6D-0889F60860D1}");

        /// <summary>
        /// Shared by every separator made with CreateSeparator(bool), so guid lookups such as
        /// IndexOf(Guid) or Find stop at the first such separator, and Remove(Guid) removes only
        /// that one.
        /// </summary>
        public static readonly Guid SeparatorGuid = new Guid("4C7F7155-E718-4ea1-AAE2-C30DAF0F369F");

        private readonly Guid _guid;
        private readonly bool _enabled;
        private readonly string _name;
        private readonly ContextMenuItemTarget _target;
        private readonly string _data;
        private readonly string _targetName;
        private readonly string _postData = String.Empty;

        /// <summary>
        /// Rejects Guid.Empty. A null data becomes an empty string, and the target name defaults to
        /// an empty string for ContentArea and to "_blank" for every other target; a Separator, for
        /// example, gets "_blank".
        /// </summary>
        public ContextMenuItem(Guid guid, string name, string data, ContextMenuItemTarget target, bool bEnabled)
        {
            if (Guid.Empty == guid)
            {
                throw new ArgumentException("The Context menu item Guid can not be set to Guid.Empty");
            }
            _guid = guid;
            _enabled = bEnabled;
            _name = name;
            _data = data ?? String.Empty;
            _target = target;
            _targetName = ContextMenuItemTarget.ContentArea == target ? "" : "_blank";
        }

        // A separator entry under the given guid.
        public ContextMenuItem(Guid guid)
            : this(guid, String.Empty, String.Empty, ContextMenuItemTarget.Separator, true)
        {
        }

        public ContextMenuItem(Guid guid, string name, string data, string postData, ContextMenuItemTarget target, bool bEnabled)
            : this(guid, name, data, target, bEnabled)
        {
            // Runs after the chained constructor, so it replaces the initial empty post data; the
            // value is stored as given, including null.
            _postData = postData;
        }

        public ContextMenuItem(Guid guid, string name, string data, ContextMenuItemTarget target, bool bEnabled, string targetName)
            : this(guid, name, data, target, bEnabled)
        {
            // Replaces the target name that the chained constructor derived from the target,
            // whatever the target is.
            _targetName = targetName;
        }

        public string Classification
        {
            get { return "ContextMenuItem"; }
        }

        public string DescriptionRef
        {
            get { return "Description"; }
        }

        /// <summary>
        /// Throws BrireRenXmlSchemaException unless the root element is named contextMenuItem.
        /// </summary>
        public void FromXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            Type thisType = typeof(ContextMenuItem);

            // LoadXml throws XmlException for malformed input before the root-name check runs.
            doc.LoadXml(xml);

            XmlNode root = doc.DocumentElement;
            if (null == root || root.Name != "contextMenuItem")
            {
                throw new BrireRenXmlSchemaException("InvalidXmlRoot", new object[] { }, thisType.FullName, thisType.Assembly);
            }
        }

        /// <summary>
        /// The name "-" here differs from the empty name set by the single-guid constructor,
        /// although both produce Separator targets.
        /// </summary>
        public static ContextMenuItem CreateSeparator(bool bEnabled)
        {
            return new ContextMenuItem(SeparatorGuid, "-", "", ContextMenuItemTarget.Separator, bEnabled);
        }

        public static ContextMenuItem CreateSeparator(Guid guid, bool bEnabled)
        {
            return new ContextMenuItem(guid, "-", "", ContextMenuItemTarget.Separator, bEnabled);
        }

        public string Data { get { return _data; } }

        public string TargetName { get { return _targetName; } }

        public string PostData { get { return _postData; } }

        public string ToXml()
        {
            // Hands the writer overload to XmlFormatOps as a delegate, so the element content
            // comes from ToXml(XmlTextWriter).
            return Profiling.Support.XmlFormatOps.ToXml(ToXml);
        }

        public void ToXml(XmlTextWriter xmlTextWriter)
        {
            // A disabled item, including a separator, writes nothing, so it is absent from its
            // parent menu's XML.
            if (IsEnabled)
            {
                xmlTextWriter.WriteStartElement("contextMenuItem");
                xmlTextWriter.WriteAttributeString("guid", Guid.ToString("B"));
                xmlTextWriter.WriteAttributeString("name", LocalisedName);
                xmlTextWriter.WriteAttributeString("data", Data);
                // The target is written as its integer value, formatted with the invariant culture
                // so the digits do not vary with the current culture.
                xmlTextWriter.WriteAttributeString("target", ((int)_target).ToString(CultureInfo.InvariantCulture));
                xmlTextWriter.WriteAttributeString("targetName", TargetName);
                xmlTextWriter.WriteAttributeString("postData", PostData);
                xmlTextWriter.WriteEndElement();
            }
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        public bool IsEnabled
        {
            get { return _enabled; }
        }

        public ContextMenuItemTarget Target
        {
            get { return _target; }
        }

        public string LocalisedName
        {
            get { return _name; }
        }
    }
}
