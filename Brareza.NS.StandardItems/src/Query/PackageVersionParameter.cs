using System;
using System.Xml;

using Brareza.NS.Logging;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// A parameter for reporting on package versions
	/// </summary>
	[ Serializable ]
	[ System.Runtime.InteropServices.Guid( "91D60557-1B12-452f-82E1-04602067860D" )]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class PackageVersionParameter : Parameter
	{
		private const string sPackageGuid = "packageGuid";
		private const string sVersionElement = "versionElement";

		private Guid m_packageGuid = Guid.Empty;
		private string m_versionElement = null;

		/// <summary>
		/// PackageVersionParameter constructor
		/// </summary>
		/// <param name="name"></param>
		public PackageVersionParameter( string name )
			: base( name )
		{
		}

		/// <summary>
		/// PackageVersionParameter default constructor
		/// </summary>
		public PackageVersionParameter()
		{
		}

		public override string Value
		{
			get
			{
				// Get the version
				Version version = GetPackageVersion();

				// Matching is exact and case-sensitive. "build", which FromXml passes as the
				// fallback, and any unrecognised value all yield the Build component. Build or
				// Revision is -1 when the stored version has too few parts, and "dot3" or "dot4"
				// then throw ArgumentException (for example "6.1" with "dot3").
				if ( m_versionElement == "major" ) return version.Major.ToString();
				else if ( m_versionElement == "minor" ) return version.Minor.ToString();
				else if ( m_versionElement == "revision" ) return version.Revision.ToString();
				else if ( m_versionElement == "dot3" ) return version.ToString( 3 );
				else if ( m_versionElement == "dot4" ) return version.ToString( 4 );
				else return version.Build.ToString();
			}
		}

		private Version GetPackageVersion()
		{
			// Load the package
			PackageItem package = Item.GetItem( m_packageGuid ) as PackageItem;

			// The package's version string must parse as a System.Version with two to four numeric
			// parts, or this throws.
			return new Version( package.Version );
		}

		/// <summary>
		/// Represent the parameter as Xml
		/// </summary>
		/// <param name="xw">An Xml Writer</param>
		public override void ToXml( XmlWriter xw )
		{
			// Type
			xw.WriteStartElement( "parameter" );

			// Attributes: Type
			xw.WriteAttributeString( "type", "packageVersion" );

			// Content
			ToXmlContent( xw );

			xw.WriteEndElement(); // Done with parameter
		}

		/// <summary>
		/// Represent the field part of this item as Xml
		/// </summary>
		/// <param name="xw">An Xml Writer</param>
		/// <usage>This function should be called by the To Xml function of
		/// the derived classes</usage>
		protected override void ToXmlContent( XmlWriter xw )
		{
			xw.WriteAttributeString( "name", m_name );
			// These attribute names must match the "@packageGuid" and "@versionElement" paths that
			// FromXml reads back.
			xw.WriteAttributeString( sPackageGuid, m_packageGuid.ToString() );
			xw.WriteAttributeString( sVersionElement, m_versionElement );
		}

		/// <summary>
		/// Initializer from xml
		/// </summary>
		/// <param name="xml">An Xml Node</param>
		public override void FromXml( XmlNode xml )
		{
			try
			{
				m_name = XmlUtils.GetXmlNodeText( xml, "@name" );
				m_packageGuid = XmlUtils.GetXmlNodeGuid( xml, "@packageGuid" );
				m_versionElement = XmlUtils.GetXmlNodeText( xml, "@versionElement", "build" );
			}
			catch ( Exception e )
			{
				// Any failure while reading the attributes is rethrown with the whole node's
				// markup, so the bad element can be found.
				throw new BrireRenException( String.Format( "Package Version Parameter missing attributes: {0}", xml.OuterXml ), e );
			}
		}

		/// <summary>
		/// PackageVersionParameter identification string
		/// </summary>
		public override string ParameterType
		{
			get
			{
				// Must stay equal to the "type" attribute written in ToXml.
				return "packageVersion";
			}
		}

		/// <summary>
		/// PackageVersionParameter type description
		/// </summary>
		public override string ParameterTypeDescription
		{
			get
			{
				return "Package Version";
			}
		}

		/// <summary>
		/// DisplayString
		/// </summary>
		public override string DisplayString
		{
			get
			{
				// Each call looks up the package again through Value.
				return this.Value;
			}
		}
	}
}
