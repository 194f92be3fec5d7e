/*
 * A serializable string-to-string dictionary of token names and values. Keys are upper-cased on
 * insert, change, lookup and containment checks, which makes key matching case-insensitive. The
 * collection reads and writes itself as XML, either through XmlReader and XmlWriter under a
 * caller-given element name or from an XmlNode tree. It implements IXmlSerializable using the
 * element name tdc.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.Tokens {
	[Serializable]
	public class TokenDefinitionCollection : GenericDictionaryBase<string, string>, IXmlSerializable {
		public TokenDefinitionCollection() {}

		public TokenDefinitionCollection( XmlReader r, string nodeName ) {
			FromXml( r, nodeName );
		}

		/// <summary>
		/// ToUpper follows the current culture, so stored keys depend on the culture in effect, and
		/// a null key throws here.
		/// </summary>
		protected override string OnGetValue( string key ) { return base.OnGetValue( key.ToUpper() ); }

		protected override void OnInsert( string key, string value ) { base.OnInsert( key.ToUpper(), value ); }

		protected override void OnChange( string key, string value ) { base.OnChange( key.ToUpper(), value ); }

		public bool Contains( string token ) { return base.ContainsKey( token.ToUpper() ); }

		public override bool ContainsKey( string key ) { return base.ContainsKey( key.ToUpper() ); }

		/// <summary>
		/// Writes one token element per entry inside the nodeName element, with the key as its name
		/// attribute and the value as a child value element. Keys come out upper-cased, as they
		/// were stored.
		/// </summary>
		public void ToXml( XmlWriter wr, string nodeName ) {
			using( ElementWriter el = new ElementWriter( wr, nodeName ) ) {
				foreach( var kvp in this ) {
					using( ElementWriter token = new ElementWriter( wr, "token" ) ) {
						wr.WriteAttributeString( "name", kvp.Key );
						wr.WriteElementString( "value", kvp.Value );
					}
				}
			}
		}

		public void FromXml( XmlReader r, string nodeName ) {
			XmlTextReaderHelper.MoveToExpectedNode( r, nodeName );

			if( !r.IsEmptyElement ) {
				var reader = new XmlNodeSetReader( r );

				while( reader.Next() ) {
					// The name attribute is read while the reader is still on the token element,
					// before it moves to the value child.
					var name = r.GetAttribute( "name" );
					XmlTextReaderHelper.MoveToExpectedNode( r, "value" );
					Add( name, r.ReadString() );
				}
			}
		}

		public void FromXml( XmlNode node, string nodeName ) {
			XmlNodeList tokens = node.SelectNodes( nodeName + "/token" );
			// A missing nodeName element, or one with no token children, leaves the collection
			// unchanged.
			if( tokens == null || tokens.Count <= 0 ) return;

			foreach( XmlNode xTokens in tokens ) {
				String name = XmlNodeHelper.GetAttr( xTokens, "name", true );
				XmlNode value = xTokens.SelectSingleNode( "value" );

				Add( name, value.InnerText );
			}
		}

		#region IXmlSerializable Members
		public XmlSchema GetSchema() { return null; }

		public void ReadXml( XmlReader reader ) { FromXml( reader, "tdc" ); }

		public void WriteXml( XmlWriter writer ) { ToXml( writer, "tdc" ); }
		#endregion
	}
}
