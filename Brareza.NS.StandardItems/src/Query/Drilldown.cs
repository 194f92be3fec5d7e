/*
 * Abstract base for report drilldown links. It holds a name, a parameter collection, a list of
 * pass-through column names and window-opening flags, and it builds a target Uri from a selected
 * data row. Subclasses supply Target, ParameterString and the outer XML element, while the base
 * writes the shared attributes and children in ToXmlContent and reads them back in FromXml. GetUrl
 * starts from Target plus ParameterString, appends pass-through columns, loads matching parameters
 * from the row, then substitutes parameter values into the string. XmlFactory picks the subclass
 * from the "type" attribute and passes KnownDrilldown results through ConvertKnownRegistered,
 * which may replace them.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using Brareza.NS.ItemManagement;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.Utilities;
using Brareza.Common;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Drilldown base class.
	/// </summary>
	[Serializable]
	[System.Obsolete( "6.0 reporting will be removed at some future date." )]
	public abstract class Drilldown
	{
		#region Inherited Declarations
		/// <summary>
		/// Display name; it is null after the parameterless constructor until a setter or a "name"
		/// attribute in FromXml supplies one.
		/// </summary>
		protected string myName;

		/// <summary>
		/// Parameters whose values GetUrl puts into the query string once every row column has been
		/// processed.
		/// </summary>
		protected ParameterArray myParameters;

		/// <summary>
		/// Column names whose row values GetUrl appends verbatim, escaped, as extra name=value
		/// pairs.
		/// </summary>
		protected StringCollection myPassThroughColumns;
		#endregion

		#region Declarations
		// Properties
		private bool myIsSameWindow = false;
		private bool myIsNewWindow = false;
		private bool myIsModalWindow = false;
		/// <summary>
		/// Default target, written to XML only while IsNewWindow is true.
		/// </summary>
		private string myNewWindowTarget = "_blank";

		// Members
		protected bool myPassThroughAllColumns = false;
		#endregion

		#region Constructors

		public abstract string Target
		{
			get;
		}

		public abstract string ParameterString
		{
			get;
			set;
		}

		public abstract void ToXml( System.Xml.XmlWriter xw );

		public Drilldown( string name )
		{
			myName = name;
			myParameters = new ParameterArray();
			myPassThroughColumns = new StringCollection();
		}

		protected Drilldown()
		{
			myName = null;
			myParameters = new ParameterArray();
			myPassThroughColumns = new StringCollection();
		}

		#endregion

		#region Public Methods

		public virtual bool IsNewWindow
		{
			get
			{
				return myIsNewWindow;
			}
			set
			{
				myIsNewWindow = value;
			}
		}

		public virtual bool IsSameWindow
		{
			get
			{
				return myIsSameWindow;
			}
			set
			{
				myIsSameWindow = value;
			}
		}

		public virtual bool IsModalWindow
		{
			get
			{
				return myIsModalWindow;
			}
			set
			{
				myIsModalWindow = value;
			}
		}

		public virtual string NewWindowTarget
		{
			get
			{
				return myNewWindowTarget;
			}
			set
			{
				// A target containing a space is logged as an error but is still stored.
				if ( value.IndexOf( " " ) >= 0 )
				{
					EventLog.ReportError( string.Format( "New window target ({0}) contains spaces.", value ) );
				}
				myNewWindowTarget = value;
			}
		}

		public virtual string Name
		{
			get
			{
				return myName;
			}
			set
			{
				myName = value;
			}
		}



		/// <summary>
		/// Example: with Target "r.aspx", an empty ParameterString and "Region" listed as a
		/// pass-through column holding "North", the string becomes "r.aspx?&amp;Region=North"
		/// before substitution. Row values are escaped once here, and the Uri constructors below
		/// are told not to escape them again.
		/// </summary>
		public virtual Uri GetUrl( Uri baseUri, DataRow selectedRow, ParameterArray reportParameters )
		{
			string queryString;
			string parameterString = ParameterString;
			queryString = this.Target + "?" + parameterString;
			if ( selectedRow != null )
			{
				foreach ( DataColumn dc in selectedRow.Table.Columns )
				{
					string name = dc.ColumnName;
					string value = selectedRow[ dc ].ToString();

					// Pass-through handling wins over parameter handling. With
					// PassThroughAllColumns set, every column is appended and no parameter is
					// touched.
					if ( PassThroughColumns.Contains( name ) || myPassThroughAllColumns )
					{
						queryString = string.Format( "{0}&{1}={2}",
							queryString,
							Escaping.Escape( name, EscapeFor.HttpQueryStringTransport ),
							Escaping.Escape( value, EscapeFor.HttpQueryStringTransport ) );
					}
					else
					{
						// An existing parameter takes the escaped row value, unless it is a
						// ConstParameter.
						if ( this.Parameters[ name ] != null )
						{
							// we don't want to change the value of a constparam as it 
							// is a param that should be passed through regardless of
							// the type of record.
							if ( !( this.Parameters[ name ] is ConstParameter ) )
								this.Parameters[ name ].Value = Escaping.Escape( value, EscapeFor.HttpQueryStringTransport );
						}
						else
						{
							// The param doesn't exist, perhaps it is referenced in the queryString
							// so we need to create the param and pass it. This is a hack.
							string paramString = Parameter.DelimiterStart + name + Parameter.DelimiterEnd;
							// A parameter is created only when a delimited placeholder for the
							// column name already appears in the string. Columns that match
							// neither rule are ignored. The added parameter stays in the
							// collection, so later calls take the branch above for that column.
							if ( queryString.IndexOf( paramString ) != -1 )
							{
								this.Parameters.Add(
									new TextParameter(
									name,
									"",
									Escaping.Escape( value, EscapeFor.HttpQueryStringTransport ) ) );
							}
						}
					}
				}
			}
			// Substitution runs after the loop so that values set for this row are the ones
			// applied.
			queryString = this.Parameters.SubstituteValue( queryString );
			// Check if query string is an absolute Uri
			if ( queryString.ToLower().StartsWith( "http" ) )
			{
				// The lower-cased prefix check catches both http and https. Any other string is
				// resolved relative to baseUri.
				return new Uri( queryString, true );
			}
			return new Uri( baseUri, queryString, true );
		}

		public virtual ParameterArray Parameters
		{
			get
			{
				return myParameters;
			}
		}

		public virtual StringCollection PassThroughColumns
		{
			get
			{
				return myPassThroughColumns;
			}
		}

		public virtual bool PassThroughAllColumns
		{
			get
			{
				return myPassThroughAllColumns;
			}
			set
			{
				myPassThroughAllColumns = value;
			}
		}

		/// <summary>
		/// Adds only parameters whose name is not already present. If the incoming array repeats a
		/// name, its first entry wins.
		/// </summary>
		public void AddReportParameters( ParameterArray parameterArray )
		{
			foreach ( Parameter p in parameterArray )
			{
				if ( this.Parameters[ p.Name ] == null && myParameters[ p.Name ] == null )
				{
					myParameters.Add( p );
				}
			}
		}

		/// <summary>
		/// Writes the guid's string form into every SpecialParameter of type MyGuid. All other
		/// parameters are left unchanged.
		/// </summary>
		public void FillSpecialParameter( Guid myGuid )
		{
			foreach ( Parameter p in this.Parameters )
			{
				if ( p is SpecialParameter )
				{
					SpecialParameter sp = ( SpecialParameter ) p;
					if ( sp.SpecialType == SpecialParameter.Type.MyGuid )
					{
						sp.Value = myGuid.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Returns indented XML for the element that the subclass's ToXml writes.
		/// </summary>
		public string ToXml()
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xtw = new XmlTextWriter( sw );
			xtw.Formatting = Formatting.Indented;
			this.ToXml( xtw );
			return sw.ToString();
		}

		/// <summary>
		/// All attributes are written before any child element, as XmlWriter requires. Empty names
		/// and false flags are omitted, and FromXml then keeps its defaults for them.
		/// </summary>
		protected virtual void ToXmlContent( XmlWriter xw )
		{
			if ( !string.IsNullOrEmpty( myName ) )
			{
				xw.WriteAttributeString( "name", myName );
			}
			if ( myIsNewWindow )
			{
				xw.WriteAttributeString( "newWindow", "true" );
			}
			if ( myIsSameWindow )
			{
				xw.WriteAttributeString( "sameWindow", "true" );
			}
			if ( myIsModalWindow )
			{
				xw.WriteAttributeString( "modalWindow", "true" );
			}
			if ( myPassThroughAllColumns )
			{
				xw.WriteAttributeString( "passAllColumns", "true" );
			}
			if ( this.Parameters.Count > 0 )
			{
				foreach ( Parameter p in this.Parameters )
				{
					p.ToXml( xw );
				}
			}
			if ( this.PassThroughColumns.Count > 0 )
			{
				foreach ( string s in this.PassThroughColumns )
				{
					xw.WriteStartElement( "passThroughColumn" );
					xw.WriteCData( s );
					xw.WriteEndElement();
				}
			}
			// FromXml treats the presence of this element as IsNewWindow = true.
			if ( this.IsNewWindow )
			{
				xw.WriteElementString( "newWindowTarget", this.NewWindowTarget );
			}
		}

        /// <summary>
        /// Initializes the values for each instance to the values defined
        /// in the xml fragment.
        /// </summary>
        public virtual void FromXml( XmlNode xml )
        {
            // A missing attribute leaves the current value. Convert.ToBoolean accepts
            // "true"/"false" in any case and throws FormatException on other text. Parameters and
            // pass-through columns are appended rather than replaced, so a second call adds
            // duplicates.
            XmlAttribute nameAttrib = xml.Attributes[ "name" ];
            if ( nameAttrib != null )
            {
                myName = nameAttrib.Value;
            }

            XmlAttribute newWindow = xml.Attributes[ "newWindow" ];
            if ( newWindow != null )
            {
                myIsNewWindow = System.Convert.ToBoolean( newWindow.Value.ToString() );
            }

            XmlAttribute sameWindow = xml.Attributes[ "sameWindow" ];
            if ( sameWindow != null )
            {
                myIsSameWindow = System.Convert.ToBoolean( sameWindow.Value.ToString() );
            }

            XmlAttribute modalWindow = xml.Attributes[ "modalWindow" ];
            if ( modalWindow != null )
            {
                myIsModalWindow = System.Convert.ToBoolean( modalWindow.Value.ToString() );
            }

            XmlAttribute passAll = xml.Attributes[ "passAllColumns" ];
            if ( passAll != null )
            {
                myPassThroughAllColumns = System.Convert.ToBoolean( passAll.Value.ToString() );
            }

            XmlNodeList paramNodes = xml.SelectNodes( "parameter" );
            foreach ( XmlNode paramNode in paramNodes )
            {
                this.Parameters.Add( Parameter.XmlFactory( paramNode ) );
            }

            XmlNodeList passNodes = xml.SelectNodes( "passThroughColumn" );
            foreach ( XmlNode passNode in passNodes )
            {
                this.PassThroughColumns.Add( passNode.InnerText );
            }

            XmlNode newWindowNode = xml.SelectSingleNode( "newWindowTarget" );
            if ( newWindowNode != null )
            {
                IsNewWindow = true;
                this.NewWindowTarget = newWindowNode.InnerText;
            }
        }

		public static Drilldown XmlFactory( XmlNode xmlNode )
		{
			Drilldown dd;

			// A missing "type" attribute maps to "", which falls to the default case and throws.
			switch ( ( xmlNode.Attributes[ "type" ] != null ) ? xmlNode.Attributes[ "type" ].Value : "" )
			{
				case "html":
					dd = new HtmlDrilldown( xmlNode );
					break;
				case "known":
					dd = new KnownDrilldown( xmlNode );
					break;
				case "registered":
					dd = new RegisteredDrilldown.ReferenceDrilldown( xmlNode );
					break;

                    // Throw an exception as we don't know how to handle this type.
				default:
					throw new BrireRenException( "Unexpected drilldown type: " + xmlNode.OuterXml );
			}

			// Every KnownDrilldown goes through conversion, and non-matching kinds come back
			// unchanged.
			if ( dd is KnownDrilldown )
			{
				dd = ConvertKnownRegistered( ( KnownDrilldown ) dd );
			}
			return dd;
		}

		/// <summary>
		/// The level-specific patterns are tested before the bare "Report=%Report%" because the
		/// bare pattern occurs inside all of them. Tested first, it would always give level 0 and
		/// leave "&amp;ReportLevel=n" behind. Example: "Report=%Report%&amp;ReportLevel=1&amp;x=1"
		/// gives level 1 and pString "&amp;x=1". When no pattern matches, reportLevel stays -1 and
		/// dd is returned as is.
		/// </summary>
		private static Drilldown ConvertKnownRegistered( KnownDrilldown dd )
		{
			Drilldown dd2 = dd; // Convert from old styles to new styles
			string pString = dd.ParameterString;
			int reportLevel = -1;


			if ( KnownDrilldown.Is_SelfDrilldown( dd ) ||
				KnownDrilldown.Is_ReportDrilldown( dd ) )
			{
				if ( dd.ParameterString.IndexOf( "Report=%Report%&ReportLevel=0" ) != -1 )
				{
					reportLevel = 0;
					pString = pString.Replace( "Report=%Report%&ReportLevel=0", "" );
				}
				else if ( dd.ParameterString.IndexOf( "Report=%Report%&ReportLevel=1" ) != -1 )
				{
					reportLevel = 1;
					pString = pString.Replace( "Report=%Report%&ReportLevel=1", "" );
				}
				else if ( dd.ParameterString.IndexOf( "Report=%Report%&ReportLevel=2" ) != -1 )
				{
					reportLevel = 2;
					pString = pString.Replace( "Report=%Report%&ReportLevel=2", "" );
				}
				else if ( dd.ParameterString.IndexOf( "Report=%Report%" ) != -1 )
				{
					reportLevel = 0;
					pString = pString.Replace( "Report=%Report%", "" );
				}

				if ( reportLevel != -1 )
				{
					if ( KnownDrilldown.Is_SelfDrilldown( dd ) )
					{
						dd2 = KnownDrilldown.CreateSelfDrilldown( dd.Name, reportLevel );
						( ( RegisteredDrilldown.ReferenceDrilldown ) dd2 ).AdditionalParameterString = pString;
					}
					else
					{
						// The "Report" parameter must hold a GUID string, or the Guid constructor
						// throws.
						dd2 = KnownDrilldown.CreateReportDrilldown( dd.Name, new Guid( dd.Parameters[ "Report" ].Value ) );
						( ( RegisteredDrilldown.ReferenceDrilldown ) dd2 ).AdditionalParameterString = pString;
					}
				}
			}
			else if ( KnownDrilldown.Is_ResourceDrilldown( dd ) )
			{
				dd2 = KnownDrilldown.CreateResourceDrilldown( dd.Name, dd.ParameterString );
			}
			return dd2;
		}
		#endregion
	}
}
