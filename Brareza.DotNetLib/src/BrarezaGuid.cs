using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace Brareza.DotNetLib
{
    /// <summary>
    /// Provide better structure storage with reference type, which can be set to be null.
    /// </summary>
    [Serializable]
    public class BrarezaGuid : IComparable, IXmlSerializable
    {
        /// <summary>
        /// Every access to Empty returns this one shared instance.
        /// </summary>
        private static readonly BrarezaGuid _empty = new BrarezaGuid(Guid.Empty) { IsReadOnly = true };

        /// <summary>
        /// Gets the Empty (BrarezaGuid whose value consists entirely of zeroes).
        /// </summary>
        public static BrarezaGuid Empty
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return BrarezaGuid._empty; }
        }

        /// <summary>
        /// Internal Guid value
        /// </summary>
        [Obsolete("Property will be gone after 8.1, QX @ 2017/01/20")]
        public Guid Guid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return m_guid; }
            set { if (m_guid != value) { m_guid = value; } }
        }

        /// <summary>
        /// Internal Guid value
        /// </summary>
        private Guid m_guid;

        internal bool IsReadOnly { get { return true; } set { } }

        #region Serializable support
#pragma warning disable 1591

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object before
        /// calling ReadXml. The value starts as Guid.Empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public BrarezaGuid() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public BrarezaGuid(Guid guid)
        {
            m_guid = guid;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public BrarezaGuid(String g)
        {
            // Guid(string) throws ArgumentNullException for null and FormatException for text that
            // is not a recognised Guid format.
            m_guid = new Guid(g);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public BrarezaGuid(Byte[] b)
        {
            // Guid(byte[]) needs exactly 16 bytes and throws ArgumentException for any other
            // length.
            m_guid = new Guid(b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public BrarezaGuid(Int32 a, Int16 b, Int16 c, Byte[] d)
        {
            // d must hold exactly 8 bytes.
            m_guid = new Guid(a, b, c, d);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public BrarezaGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
        {
            m_guid = new Guid(a, b, c, d, e, f, g, h, i, j, k);
        }
#pragma warning restore 1591
        #endregion

        /// <summary>
        /// Returns the value as string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The default format is "D": 32 hex digits in 8-4-4-4-12 groups with hyphens.
            return m_guid.ToString(); ;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public string ToString(String format)
        {
            // A null or empty format means "D". Letters other than N, D, B, P or X throw
            // FormatException.
            return m_guid.ToString(format); ;
        }

        /// <summary>
        /// Encodes the 16-byte array of the Guid this BrarezaGuid represents.
        /// </summary>
        /// <returns>16-byte array of the Guid this BrarezaGuid represents.</returns>
        public byte[] ToByteArray()
        {
            // The first three fields are stored little-endian, so the order differs from the text.
            // For 00112233-4455-6677-8899-aabbccddeeff the array starts 33 22 11 00 55 44 77 66 88
            // 99.
            return m_guid.ToByteArray();
        }

        /// <summary>
        /// Returns the HashCode for underlying Guid.
        /// </summary>
        /// <returns>hash code for this <see cref="BrarezaGuid"/>.</returns>
        public override int GetHashCode()
        {
            // This hashes the same way as the raw Guid, so it stays consistent with Equals, which
            // also accepts a boxed Guid.
            return m_guid.GetHashCode();
        }
                
        public override bool Equals(object obj)
        {
            // If obj is not a BrarezaGuid, it is compared through Guid.Equals(object). A boxed
            // Guid with the same value is equal, and null or any other type is not.
            BrarezaGuid guid = obj as BrarezaGuid;
            if (guid == null)
            {
                return m_guid.Equals(obj);
            }
            return m_guid.Equals(guid.m_guid);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static bool operator !=(BrarezaGuid a, BrarezaGuid b)
        {
            return !(a == b);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static bool operator ==(BrarezaGuid a, BrarezaGuid b)
        {
            // ReferenceEquals is used because a plain null test here would call this operator
            // again. Two nulls are equal, and exactly one null is not.
            if (!ReferenceEquals(a, null))
            {
                return !ReferenceEquals(b, null) && a.Equals(b);
            }
            return ReferenceEquals(b, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static bool operator !=(BrarezaGuid a, Guid b)
        {
            return !(a == b);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static bool operator ==(BrarezaGuid a, Guid b)
        {
            // A null BrarezaGuid never equals any Guid value.
            return !ReferenceEquals(a, null) && a.m_guid == b;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static bool operator <(BrarezaGuid a, BrarezaGuid b)
        {
            // A null left operand always gives true. A non-null left operand is never less than a
            // null right one.
            return ReferenceEquals(a, null) || !ReferenceEquals(b, null) && a.m_guid.CompareTo(b.m_guid) < 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static bool operator >(BrarezaGuid a, BrarezaGuid b)
        {
            // A non-null value is greater than null, and a null left operand is never greater.
            return !ReferenceEquals(a, null) && (ReferenceEquals(b, null) || a.m_guid.CompareTo(b.m_guid) > 0);
        }

        #region 获取排序键

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static bool operator <(BrarezaGuid obj, Guid obj2)
        {
            // A null left operand is less than every Guid.
            return ReferenceEquals(obj, null) || obj.m_guid.CompareTo(obj2) < 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static bool operator >(BrarezaGuid a, Guid b)
        {
            return !ReferenceEquals(a, null) && a.m_guid.CompareTo(b) > 0;
        }

        #endregion

        #region IComparable Members

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public int CompareTo(object obj)
        {
            BrarezaGuid guid = obj as BrarezaGuid;
            if (guid == null)
            {
                // This falls back to Guid.CompareTo(object), which returns 1 for null and throws
                // ArgumentException for a type that is not a Guid.
                return m_guid.CompareTo(obj);
            }
            return m_guid.CompareTo(guid.m_guid);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public int CompareTo(Guid value)
        {
            return m_guid.CompareTo(value);
        }

        #endregion

        #region IXmlSerializable Members


        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the <see cref="T:System.Xml.Serialization.XmlSchemaProviderAttribute"/> to the class.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
        /// 
        /// </returns>
        XmlSchema IXmlSerializable.GetSchema() { return null; }
        
        /// <summary>
        /// Generates a object from its XML representation.
        /// </summary>
        /// <param name="reader"><see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized.</param>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // The reader is positioned on the wrapper element. ReadXml has to consume both its
            // start and its end tag.
            reader.MoveToContent();
            reader.ReadStartElement();            
            // This throws XmlException if the first child is not an element named Guid.
            string guidString = reader.ReadElementString("Guid");

            Guid value;
            // Empty or unparsable text yields Guid.Empty instead of throwing.
            this.m_guid = !(string.IsNullOrEmpty(guidString) || !Guid.TryParse(guidString, out value)) ? value : Guid.Empty;

            reader.ReadEndElement();
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer"><see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized.</param>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // The serializer writes the wrapper element itself, so only the inner Guid element is
            // written here.
            writer.WriteElementString("Guid", this.m_guid.ToString());
        }
        #endregion
    }

}
