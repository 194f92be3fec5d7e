namespace Brareza.NS.ResourceManagement
{
    /// <summary>
    /// XML attribute/element constants used for serialization of the changes messages
    /// </summary>
    public class ResourceAssociationXmlConstants
    {
        /// <summary>
        /// "resourceAssociation" element
        /// </summary>
        public const string resourceAssociation = "resourceAssociation";

        /// <summary>
        /// "resourceAssociations" element name
        /// </summary>
        public const string resourceAssociations = "resourceAssociations";

        /// <summary>
        /// "typeGuid" attribute name
        /// </summary>
        public const string typeGuid = "typeGuid";

        /// <summary>
        /// "parentResourceRef" element name
        /// </summary>
        public const string parentResourceRef = "parentResourceRef";

        /// <summary>
        /// "childResourceRef" element name
        /// </summary>
        public const string childResourceRef = "childResourceRef";

        /// <summary>
        /// "parentResourceGuid" element name
        /// </summary>
        public const string parentResourceGuid = "parentResourceGuid";

        /// <summary>
        /// "childResourceGuid" element name
        /// </summary>
        public const string childResourceGuid = "childResourceGuid";

        /// <summary>
        /// "operationType" element name
        /// </summary>
        public const string operationType = "operationType";

        /// <summary>
        /// "childResource" element name
        /// </summary>
        public const string childResource = "childResource";

        /// <summary>
        /// "ref" attribute name
        /// </summary>
        public const string refAttribute = "ref";

        /// <summary>
        /// "guid" attribute name
        /// </summary>
        public const string guidAttribute = "guid";
    }
}
