/*
 * Turns an XML list of available updates into read-only descriptors and decides whether an
 * installed product version should receive each one. FromXml reads every /Updates/Update element's
 * attributes and ReleaseNotes child, resolves "./" locations against a base location and builds
 * target version patterns. IsTarget then matches a product name and version against one
 * descriptor. Equality and the hash code cover only the product name, the available version and
 * the target versions.
 */
namespace Brareza.Diagnostics.AutoUpdate
{
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.Xml;

	public class UpdateDescriptor
	{
		/// <summary>
		/// A version component equal to this value is a wildcard in target patterns, and a caller
		/// version with all four components equal to it matches any descriptor of the same product.
		/// </summary>
		private const int MissingValue = 9999;

		private string productName;
		private Version availableVersion;
		private Version[] targetVersions;
		private string updateLocation;
		private string updateSignature;
		private string releaseNotes;
		private string importance;
		/// <summary>
		/// Computed once in the constructor as the sum of the hash codes of the product name as
		/// passed, the available version and each target version.
		/// </summary>
		private int hashCode;

		public UpdateDescriptor( string productName, Version availableVersion, Version[] targetVersions, string updateLocation, string updateSignature, string releaseNotes, string importance )
		{
			// Trimmed so that IsTarget, which also trims its argument, compares names without
			// surrounding whitespace; a null name throws here.
			this.productName = productName.Trim();
			this.availableVersion = availableVersion;
			this.targetVersions = targetVersions;
			this.updateLocation = updateLocation;
			this.updateSignature = updateSignature;
			this.releaseNotes = releaseNotes;
			this.importance = importance;

			this.hashCode = productName.GetHashCode();
			this.hashCode += availableVersion.GetHashCode();
			if( targetVersions != null )
				foreach( Version v in targetVersions )
					this.hashCode += v.GetHashCode();
		}

		public string ProductName
		{
			get
			{
				return productName;
			}
		}

		public Version AvailableVersion
		{
			get
			{
				return availableVersion;
			}
		}

		public Version[] TargetVersions
		{
			get
			{
				return targetVersions;
			}
		}

		public string UpdateLocation
		{
			get
			{
				return updateLocation;
			}
		}

		public string UpdateSignature
		{
			get
			{
				return updateSignature;
			}
		}

		public string ReleaseNotes
		{
			get
			{
				return releaseNotes;
			}
		}

		public string Importance
		{
			get
			{
				return this.importance;
			}
		}

		public bool IsTarget( string productName, Version version )
		{
			productName = productName.Trim();

			if( productName != this.productName )
				return false;

			// Checked before the version comparison, so an all-wildcard caller version matches
			// regardless of the available version.
			if( version.Major == MissingValue && version.Minor == MissingValue && version.Build == MissingValue && version.Revision == MissingValue )
				return true;

			if( version >= this.availableVersion )
				return false;

			// With no patterns, every lower version qualifies; FromXml itself never produces an
			// empty list.
			if( targetVersions == null || targetVersions.Length == 0 )
				return true;

			foreach( Version inspected in targetVersions )
			{
				if( ( inspected.Major == MissingValue || inspected.Major == version.Major )
					&& ( inspected.Minor == MissingValue || inspected.Minor == version.Minor )
					&& ( inspected.Build == MissingValue || inspected.Build == version.Build )
					&& ( inspected.Revision == MissingValue || inspected.Revision== version.Revision ) )
					return true;
			}

			return false;
		}

		public static UpdateDescriptor[] FromXml( string xmlFragment )
		{
			return FromXml( xmlFragment, string.Empty );
		}

		public static UpdateDescriptor[] FromXml( string xmlFragment, string baseLocation )
		{
			// Null or empty input returns an empty array without parsing.
			if( xmlFragment == null || xmlFragment.Length == 0 )
				return new UpdateDescriptor[0];

			try
			{
				XmlDocument document = new XmlDocument();
				// No external resources are resolved while the XML loads.
				document.XmlResolver = null;
				document.LoadXml( xmlFragment );

				ArrayList list = new ArrayList();
				foreach( XmlNode node in document.SelectNodes( "/Updates/Update" ) )
				{
					XmlAttribute attribute = node.Attributes[ "productName" ];
					// Missing attributes become empty strings.
					string rawProductName = attribute != null ? attribute.Value : string.Empty;

					attribute = node.Attributes[ "version" ];
					string rawAvailableVersion = attribute != null ? attribute.Value : string.Empty;

					attribute = node.Attributes[ "targetVersions" ];
					string rawTargetVersions = attribute != null ? attribute.Value : string.Empty;

					attribute = node.Attributes[ "updateLocation" ];
					string rawUpdateLocation = attribute != null ? attribute.Value : string.Empty;

					attribute = node.Attributes[ "updateSignature" ];
					string rawUpdateSignature = attribute != null ? attribute.Value : string.Empty;

					attribute = node.Attributes[ "importance" ];
					string rawImportance = attribute != null ? attribute.Value : string.Empty;

					XmlNode textNode = node.SelectSingleNode( "./ReleaseNotes" );
					string rawReleaseNotes;
					if( textNode != null )
						rawReleaseNotes = textNode.InnerText;
					else
						rawReleaseNotes = string.Empty;

					// The base is concatenated directly, so base "updates/" with "./pkg.zip" gives
					// "updates/pkg.zip"; with the default empty base only the prefix is removed.
					if( rawUpdateLocation.StartsWith( "./" ) )
						rawUpdateLocation = baseLocation + rawUpdateLocation.Substring( 2 );

					Version[] targetVersions;
					if( rawTargetVersions == null || rawTargetVersions.Length == 0 )
					{
						// An absent or empty targetVersions attribute becomes one all-wildcard
						// pattern, so every version below the available one matches.
						targetVersions = new Version[] { new Version ( MissingValue, MissingValue, MissingValue, MissingValue ) };
					}
					else
					{
						// Entries may be separated by commas or semicolons; an entry that is not a
						// version string throws.
						string[] versions = rawTargetVersions.Split( new char[] { ',' , ';' } );
						targetVersions = new Version[ versions.Length ];
						for( int vc = 0; vc < targetVersions.Length; vc++ )
							targetVersions[vc] = new Version( versions[ vc ] );
					}

					// A missing or malformed version attribute throws inside the Version
					// constructor, and the catch then discards every descriptor, not only this
					// one.
					UpdateDescriptor candidate = new UpdateDescriptor( rawProductName, new Version( rawAvailableVersion ), targetVersions, rawUpdateLocation, rawUpdateSignature, rawReleaseNotes, rawImportance );
					list.Add( candidate );
				}

				return (UpdateDescriptor[]) list.ToArray( typeof( UpdateDescriptor ) );
			}
			catch
			{
				// Any XML or parse error is only traced, and control falls through to return an
				// empty array.
				Trace.WriteLine( "Failed to read update descriptors." );
			}

			return new UpdateDescriptor[0];
		}

		public override int GetHashCode()
		{
			return this.hashCode;
		}

		public override bool Equals(object obj)
		{
			if( object.ReferenceEquals( this, obj ) )
				return true;

			UpdateDescriptor u = obj as UpdateDescriptor;
			if( u == null )
				return false;

			// A cheap rejection before the field comparisons.
			if( this.hashCode != u.hashCode )
				return false;

			if( this.productName != u.productName )
				return false;

			// Location, signature, release notes and importance do not take part in equality.
			if( this.availableVersion != u.availableVersion )
				return false;

			if( this.targetVersions == null && u.targetVersions == null )
				return true;

			if( this.targetVersions == null || u.targetVersions == null )
				return false;

			if( this.targetVersions.Length != u.targetVersions.Length )
				return false;

			// Target versions must match in the same order.
			for( int index = 0; index < this.targetVersions.Length; index++ )
				if( !this.targetVersions[index].Equals( u.targetVersions[index] ) )
					return false;

			return true;
		}
	}
}
