/*
 * Stored item that wraps one Drilldown, read from its "drilldown" child, under the alias
 * "RegisteredDrilldown:" plus the invariant name. The nested ReferenceDrilldown points at such an
 * item by name. On first use it loads the item, merges its own parameters, pass-through columns
 * and extra parameter string into that item's Drilldown object, and forwards Target,
 * ParameterString, Parameters and GetUrl to it. The Additional* accessors clear the loaded
 * reference so the next use reloads and merges again. Display names depend on the kind of
 * reference, and only the localized form is cached.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;
using Brareza.NS.Configuration;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Query
{
	[Serializable]
	[System.Obsolete( "6.0 reporting will be removed at some future date." )]
	[Guid("8D20FADC-1543-4552-828F-77B391B8FDD7")]
	public class RegisteredDrilldown : Item
	{
		private Drilldown drilldown;

		public Drilldown Drilldown
		{
			get
			{
				return drilldown;
			}
		}

		public RegisteredDrilldown() { }

        protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			// The alias gives the lookup key that ReferenceDrilldown later passes to Item.GetItem.
			Alias = "RegisteredDrilldown:" + this.InvariantName;

			XmlNode drilldownNode = itemNode.SelectSingleNode("drilldown");
			if (drilldownNode != null)
			{
				drilldown = Drilldown.XmlFactory(drilldownNode);
			}
			else
			{
				// An item without a drilldown child is rejected, so a successful load always sets
				// the field.
				throw new BrireRenException("RegisteredDrilldown is missing drilldown node.");
			}
		}

         protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			Alias = "RegisteredDrilldown:" + this.InvariantName;
			base.OnToXml(xmlBuilder);
			if (drilldown != null)
			{
				drilldown.ToXml(xmlBuilder);
			}
			else
			{
				throw new BrireRenException("RegisteredDrilldown is missing drilldown node.");
			}
		}

		public static StringCollection GetAllNames()
		{
			StringCollection allRegNames = new StringCollection();
			DataTable regDrillDowns = new DataTable();
			// The class GUID comes from the Guid attribute on this type, so only items of this
			// class are listed. The result is an empty collection when none exist.
			string sql = "select distinct Name from [vNonResourceItem] where ClassGuid = '" + typeof( RegisteredDrilldown ).GUID + "'";
			using( DatabaseContext context = DatabaseContext.GetContext() )
			{
				SqlDataAdapter da = (SqlDataAdapter)context.CreateDataAdapter( sql );
				da.Fill( regDrillDowns );
			}
			foreach( DataRow dr in regDrillDowns.Rows )
			{
				allRegNames.Add( dr[ "Name" ].ToString() );
			}
			return allRegNames;
		}

		public ReferenceDrilldown CreateReferenceDrilldown()
		{
			return new ReferenceDrilldown( Name );
		}

		/// <summary>
		/// Well-known reference names that GetDrillDownName and GetUrl compare against
		/// referenceName.
		/// </summary>
		public static string ToSelfName = "Core:Self";
		public static string ToReportName = "Core:Report";
		public static string ToResourceManagerName = "Core:ResourceManager";
		
		public class ReferenceDrilldown : Drilldown
		{
			private string referenceName;
			private Drilldown _referencedDrilldown;

			/// <summary>
			/// Loads lazily. Own parameters replace same-named ones on the referenced drilldown,
			/// own pass-through columns are added if absent, and the additional string is appended
			/// after "&amp;". Example: "a=1" with additional "b=2" becomes "a=1&amp;b=2". The
			/// changes apply to the Drilldown object held by the loaded item.
			/// </summary>
			private Drilldown referencedDrilldown
			{
				get
				{
					if( _referencedDrilldown == null )
					{
						RegisteredDrilldown dd = (RegisteredDrilldown)Item.GetItem( "RegisteredDrilldown:" + referenceName );
						_referencedDrilldown = dd.Drilldown;
						if( _referencedDrilldown == null )
						{
							throw new BrireRenException( string.Format( "Unable to find referenced drilldown '{0}'.", referenceName ) );
						}

						// Only a direct reference to this very object is detected.
						if( _referencedDrilldown == this )
						{
							throw new BrireRenException( "Self referencing reference drilldown." );
						}


						foreach( Parameter p in myParameters )
						{
							if( _referencedDrilldown.Parameters[ p.Name ] != null )
							{
								_referencedDrilldown.Parameters.Delete( p.Name );
							}

							_referencedDrilldown.Parameters.Add( p );
						}
						foreach( string s in myPassThroughColumns )
						{
							if( !_referencedDrilldown.PassThroughColumns.Contains( s ) )
							{
								_referencedDrilldown.PassThroughColumns.Add( s );
							}
						}
						if( m_AdditionalParameterString != null )
						{
							_referencedDrilldown.ParameterString += "&" + m_AdditionalParameterString;
						}
					}
					return _referencedDrilldown;
				}
			}

			/// <summary>
			/// When true, this reference's own window settings override the referenced drilldown's
			/// settings.
			/// </summary>
			bool m_haveNewWindowInfo = false;
			/// <summary>
			/// Cached localized name, cleared by the Name setter.
			/// </summary>
			string cacheName = null;
            /// <summary>
            /// Excluded from serialization and rebuilt on demand by ResMgr.
            /// </summary>
            [NonSerialized]
			BrarezaResourceManager m_resMgr = null;
			
			public ReferenceDrilldown( string name )
			{
				// Blank names are rejected, and the stored name is trimmed.
				if( name == null || name.Trim().Length == 0 )
				{
					throw new BrireRenException( "ReferenceDrilldowns name is null or an empty string." );
				}
				referenceName = name.Trim();
			}

			/// <summary>
			/// The "name" attribute is the reference key, while a "name" child element is the
			/// display name. Either a newWindow attribute or a newWindowTarget element marks the
			/// window settings as overridden.
			/// </summary>
			public ReferenceDrilldown( XmlNode node )
			{
				if( node.Attributes[ "name" ] != null )
				{
					referenceName = node.Attributes[ "name" ].Value.Trim();
				}
				if( string.IsNullOrEmpty( referenceName ) )
				{
					throw new BrireRenException( "ReferenceDrilldown xml is missing the name attribute, or the attribute contains an empty string." );
				}

				XmlAttribute passAll = node.Attributes[ "passAllColumns" ];
				if( passAll != null )
				{
					myPassThroughAllColumns = System.Convert.ToBoolean( passAll.Value.ToString() );
				}

				XmlAttribute newWindow = node.Attributes[ "newWindow" ];
				if( newWindow != null )
				{
					m_haveNewWindowInfo = true;
					IsNewWindow = System.Convert.ToBoolean( newWindow.Value.ToString() );
				}

				XmlAttribute sameWindow = node.Attributes[ "sameWindow" ];
				if( sameWindow != null )
				{
					IsSameWindow = System.Convert.ToBoolean( sameWindow.Value.ToString() );
				}

				XmlAttribute modalWindow = node.Attributes[ "modalWindow" ];
				if ( modalWindow != null )
				{
					IsModalWindow = System.Convert.ToBoolean( modalWindow.Value.ToString() );
				}

				XmlNode nameNode = node.SelectSingleNode( "name" );
				if ( nameNode != null )
				{
					myName = nameNode.InnerText;
				}

				XmlNodeList paramNodes = node.SelectNodes( "parameter" );
				foreach ( XmlNode paramNode in paramNodes )
				{
					myParameters.Add( Parameter.XmlFactory( paramNode ) );
				}

				XmlNodeList passNodes = node.SelectNodes( "passThroughColumn" );
				foreach ( XmlNode passNode in passNodes )
				{
					myPassThroughColumns.Add( passNode.InnerText );
				}

				XmlNode additionalQueryStringNode = node.SelectSingleNode( "additionalQueryString" );
				if ( additionalQueryStringNode != null )
				{
					m_AdditionalParameterString = additionalQueryStringNode.InnerText;
				}

				XmlNode newWindowTargetNode = node.SelectSingleNode( "newWindowTarget" );
				if ( newWindowTargetNode != null )
				{
					m_haveNewWindowInfo = true;
					IsNewWindow = true;
					NewWindowTarget = newWindowTargetNode.InnerText;
				}
			}

			/// <summary>
			/// Clearing the cache assumes the caller may change the collection, so the next use
			/// reloads and merges again.
			/// </summary>
			public ParameterArray AdditionalParameters
			{
				get
				{
					_referencedDrilldown = null;
					return myParameters;
				}
			}

			string m_AdditionalParameterString;
			public string AdditionalParameterString
			{
				get
				{
					return m_AdditionalParameterString;
				}
				set
				{
					_referencedDrilldown = null;
					m_AdditionalParameterString = value;
				}
			}

			public StringCollection AdditionalPassThroughcolumns
			{
				get
				{
					_referencedDrilldown = null;
					return myPassThroughColumns;
				}
			}

			public string ReferenceName
			{
				get
				{
					return referenceName;
				}
			}

			public override void ToXml( System.Xml.XmlWriter writer )
			{
				writer.WriteStartElement( "drilldown" );
				writer.WriteAttributeString( "type", "registered" );
				writer.WriteAttributeString( "name", referenceName );
				// Always written as "True" or "False", which Convert.ToBoolean reads back.
				writer.WriteAttributeString( "passAllColumns", myPassThroughAllColumns.ToString() );
				if ( m_haveNewWindowInfo )
				{
					if ( IsNewWindow )
					{
						writer.WriteAttributeString( "newWindow", "true" );
					}
				}
				if ( this.IsSameWindow )
				{
					writer.WriteAttributeString( "sameWindow", "true" );
				}
				if ( this.IsModalWindow )
				{
					writer.WriteAttributeString( "modalWindow", "true" );
				}
				if ( myName != null )
				{
					writer.WriteStartElement( "name" );
					// The unlocalized name is stored, so localization is applied again on each
					// load.
					writer.WriteCData( GetDrillDownName(false) );
					writer.WriteEndElement();
				}

				if ( this.myParameters.Count > 0 )
				{
					foreach ( Parameter p in this.myParameters )
					{
						p.ToXml( writer );
					}
				}
				if ( this.myPassThroughColumns.Count > 0 )
				{
					foreach ( string s in this.myPassThroughColumns )
					{
						writer.WriteStartElement( "passThroughColumn" );
						writer.WriteCData( s );
						writer.WriteEndElement();
					}
				}
				if ( m_AdditionalParameterString != null )
				{
					writer.WriteStartElement( "additionalQueryString" );
					writer.WriteCData( m_AdditionalParameterString );
					writer.WriteEndElement();
				}
				if (m_haveNewWindowInfo)
				{
					if (IsNewWindow)
					{
						writer.WriteElementString("newWindowTarget", NewWindowTarget);
					}
				}

				writer.WriteEndElement();
			}

			public override string Name
			{
				get
				{
					return GetDrillDownName(true);
				}
				set
				{
					base.Name = value;
					cacheName = null;
				}
			}

			/// <summary>
			/// Only the localized result is cached; an unlocalized request is always worked out
			/// afresh.
			/// </summary>
			public string GetDrillDownName( bool bLocalizeName )
			{
				// Order of preference: this object's own name; for report references, the name of
				// the item whose GUID is in "Report"; for self references, a formatted level; then
				// the referenced drilldown's name; else the fallback.
				if ( bLocalizeName && this.cacheName != null )
					return cacheName;

				string name;
				
				
				if ( myName != null )
				{
					if ( bLocalizeName )
					{
						name = GetLocalizedDrillDownName();
					}
					else
					{
						name = base.Name;
					}
				}
				else if (referenceName==ToReportName)
				{
					try
					{
						// Any failure, such as a missing parameter or a malformed GUID, falls back
						// to this object's own name.
						Guid id = new Guid(referencedDrilldown.Parameters["Report"].Value);
						name = Item.GetName(id);
					}
					catch
					{
						if ( bLocalizeName )
						{
							name = GetLocalizedDrillDownName();
						}
						else
						{
							name = base.Name;
						}
					}
				}
				else if ( referenceName == ToSelfName )
				{
					try
					{
						string level = referencedDrilldown.Parameters["ReportLevel"].Value;
						
						
						// The "DrilldownToLevelFormat" resource receives the level as {0}.
						name = string.Format( ResMgr.GetString( "DrilldownToLevelFormat" ),level );
						
					}
					catch
					{
						if ( bLocalizeName )
						{
							name = GetLocalizedDrillDownName();
						}
						else
						{
							name = base.Name;
						}
					}
				}
				else if ( !string.IsNullOrEmpty( referencedDrilldown.Name ) )
				{
					name = referencedDrilldown.Name;
				}

				else
				{
					if ( bLocalizeName )
					{
						name = GetLocalizedDrillDownName();
					}
					else
					{
						name = base.Name;
					}
				}
				if ( bLocalizeName )
					cacheName = name;
				return name;
			}

			/// <summary>
			/// Looks up "drilldown." plus the trimmed name, then the untrimmed name; a result equal
			/// to the key counts as not found. Example: " Sales " tries "drilldown.Sales", then
			/// "drilldown. Sales ". Any exception returns base.Name.
			/// </summary>
			private string GetLocalizedDrillDownName()
			{
				string retVal = string.Empty;
				
				try
				{
					retVal = base.Name;
					string toCompare = "drilldown." + base.Name.Trim();
					retVal = StringManager.GetString(Core.NSLocalizationFallbackGuid, toCompare);
					if (retVal == toCompare)
					{
						toCompare = "drilldown." + base.Name;
						retVal = StringManager.GetString(Core.NSLocalizationFallbackGuid, toCompare);
						if (retVal == toCompare)
						{
							retVal = base.Name;
						}
					}
				}
				catch
				{
					retVal = base.Name;
				}

				return retVal;
			}

			public override string ParameterString
			{
				get
				{
					// After the first load, this already includes the appended additional string.
					return this.referencedDrilldown.ParameterString;
				}
				set
				{
					// The extra text is appended with the same "&" separator used when resolving.
					if ( m_AdditionalParameterString == null )
					{
						this.referencedDrilldown.ParameterString = value;
					}
					else
					{
						this.referencedDrilldown.ParameterString = value + "&" + this.m_AdditionalParameterString;
					}
				}
			}

			public override string Target
			{
				get
				{
					return referencedDrilldown.Target;
				}
			}

			public override Uri GetUrl( Uri baseUri, DataRow selectedRow, ParameterArray reportParameters )
			{
				// The reference's own pass-all flag is pushed down before the URL is built.
				referencedDrilldown.PassThroughAllColumns = myPassThroughAllColumns;
				Uri returnedUrl = referencedDrilldown.GetUrl( baseUri, selectedRow, reportParameters );
				string query = returnedUrl.Query;
				if ( KnownDrilldown.Is_ReportDrilldown( referencedDrilldown ) )
				{
					if ( query.IndexOf( "isdrilldown" ) == -1 )
					{
						// Uri.Query keeps its leading "?" when it is not empty. Example: "?id=5"
						// becomes "?id=5&isdrilldown=true", and "" becomes "?isdrilldown=true".
						// The presence check is case-sensitive.
						if ( query.Length == 0 ) query += "?isdrilldown=true"; else query += "&isdrilldown=true";
					}
				}
				if ( referenceName == ToSelfName )
				{
					foreach ( Parameter p in reportParameters.GlobalParameters )
					{
						// The name is matched only after "?" or "&" and before "=", ignoring case,
						// so a name that is a suffix of another parameter does not count as
						// present.
						string questionSider = "?" + p.Name.ToLower() + "=";
						string ampersandSider = "&" + p.Name.ToLower() + "=";
						if ( query.IndexOf( questionSider, StringComparison.OrdinalIgnoreCase ) == -1
							&& query.IndexOf( ampersandSider, StringComparison.OrdinalIgnoreCase ) == -1 )
						{
							bool forceNoQuestion = true;
							string pvalue = p.ToQueryString( forceNoQuestion );
							// Global parameters that give empty text are skipped.
							if ( !string.IsNullOrEmpty( pvalue ) )
								query += "&" + pvalue;
						}
					}
				}
				// GetLeftPart drops the old query and fragment, and the rebuilt query replaces
				// them.
				string urlLeft = returnedUrl.GetLeftPart( UriPartial.Path );
				return new Uri( urlLeft + query, true );
			}

			public override ParameterArray Parameters
			{
				get
				{
					return referencedDrilldown.Parameters;
				}
			}

			public override StringCollection PassThroughColumns
			{
				get
				{
					return referencedDrilldown.PassThroughColumns;
				}
			}

			public override bool PassThroughAllColumns
			{
				get
				{
					return myPassThroughAllColumns;
				}
				// Sets both flags so the referenced drilldown matches this one.
				set
				{
					referencedDrilldown.PassThroughAllColumns = value;
					myPassThroughAllColumns = value;
				}
			}

			public override bool IsNewWindow
			{
				get
				{
					if ( m_haveNewWindowInfo )
					{
						return base.IsNewWindow;
					}
					else
					{
						return referencedDrilldown.IsNewWindow;
					}
				}
				// Setting either window property marks the overrides as present for both getters.
				set
				{
					m_haveNewWindowInfo = true;
					base.IsNewWindow = value;
				}
			}

			public override string NewWindowTarget
			{
				get
				{
					if ( m_haveNewWindowInfo )
					{
						return base.NewWindowTarget;
					}
					else
					{
						return referencedDrilldown.NewWindowTarget;
					}
				}
				set
				{
					m_haveNewWindowInfo = true;
					base.NewWindowTarget = value;
				}
			}

			private BrarezaResourceManager ResMgr
			{
				get
				{
					
					// Locking on this makes concurrent first reads create a single manager per
					// instance. A deserialized instance builds a new one.
					lock( this )
					{
						
						if ( m_resMgr == null )
						{
							m_resMgr = new BrarezaResourceManager( typeof( KnownDrilldown ) );
						}
						
					}
					return m_resMgr;
				}
			}


		}
	}
}
