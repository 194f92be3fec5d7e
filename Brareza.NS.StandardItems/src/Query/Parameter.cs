using System;
using System.Xml;
using System.Data;
using System.Data.SqlTypes;
using System.Collections;
using System.ComponentModel;

using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Encapsulates a query parameter. Parameter instances are not associated
	/// with a particular query. Instead, queries can use parameters by including
	/// the appropriate subsitution names in their query text.
	/// </summary>
	/// <seealso cref="Parameters"/>
	/// <seealso cref="QueryItem"/>
	/// <seealso cref="QueryResultItem"/>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Serializable(), System.Runtime.InteropServices.Guid("59E3BA56-2604-4de4-9B42-0752CAB60FB2")]
	public class Parameter : IQueryParameter
	{

		#region ##### BEGIN XML SERIALIZATION #####

		/// <summary>
		/// Parameter factory to create these things from XML.
		/// </summary>
		/// <param name="xmlNode"></param>
		/// <returns></returns>
		public static Parameter XmlFactory(XmlNode xmlNode)
		{
			Parameter newParam = null;
			string kind = string.Empty;
			XmlAttribute attr = xmlNode.Attributes["type"];

			if (attr != null)
			{
				kind = attr.Value;
			}

			switch (kind)
			{
				case "query":
					newParam = new QueryParameter("QueryNada", "nada");
					break;

				case "filter":
					newParam = new FilterParameter();
					break;

				case "text":
					newParam = new TextParameter("TextNada", "promptnada", "nada");
					break;

				case "const":
					newParam = new ConstParameter("ConstNada", "nada");
					break;

				case "registry":
					newParam = new RegParameter("RegNada", "nada", "nada", "nada");
					break;

				case "packagebuild":
					newParam = new PkgBuildParameter("PKGNada", "nada");
					break;

                case "packageVersion":
                    newParam = new PackageVersionParameter("PkgVersionNada");
                    break;

                case "dataTable":
                    newParam = new DataTableParameter("DataTableNada", "nada", DataTableParameter.TableType.DataBase);
					break;

				case "dropdown":
                    newParam = new DropdownParameter("DDNada", "nada", DropdownType.FixedList, string.Empty, string.Empty);
					break;

                case "comboBox":
                    newParam = new ComboBoxParameter("DDNada", "nada", DropdownType.FixedList, string.Empty, string.Empty);
					 break;

				case "special":
					newParam = new SpecialParameter();
					break;

				case "context":
                    newParam = new ContextParameter("ContextNada", ContextParameter.EnumParameterType.ComputerName, "");
					break;

                case "http":
                    newParam = new HTTPVariableParameter("HttpNada", HTTPVariableParameter.VariableTypes.URL);
                    break;

                case "runtime":
                    newParam = new RuntimeParameter("RuntimeNada", RuntimeParameter.RuntimeTypes.NAME);
                    break;

                case "securitygroupmembership":
                    newParam = new SecurityGroupMembershipParameter("securitygroupmembership");
                    break;

				case "custom":
					// If this is a custom parameter, it will be initalized from XML during the CustomLoader.CreateInstanceFromXml call
					newParam = (Parameter)CustomLoader.CreateInstanceFromXml(xmlNode);
					break;

				default:
					// If we don't know what kind of parameter this is supposed to be, we need to throw an exception.
					throw new Brareza.NS.Exceptions.BrireRenException("Could not create parameter: No parameter type was given.");
			}

			// This will call the parameter's FromXML for the XmlNode that was passed in, filling it with all the correct data.
			newParam.FromXml(xmlNode);

			return newParam;
		}

		/// <summary>
		/// SubParameters need to know if they are being substituted.
		/// This is used to determine if they show up when the parameter panel displays them
		/// </summary>
		public virtual bool IsSubstituted
		{
			get { return m_isSubstituted; }
			set { m_isSubstituted = value; }
		}

		public virtual string DisplayString {
			get { return string.Empty; }
		}

		#endregion ####### END XML SERIALIZATION #######

		#region ##### BEGIN MEMBER VARIABLES #####

		/// <summary>
		/// The name of this parameter
		/// </summary>
		protected string m_name = string.Empty;

		/// <summary>
		/// The value of this parameter
		/// </summary>
		protected string m_value = null;

		protected SqlDbType m_valueType = SqlDbType.Variant;

		/// <summary>
		/// The default value of this parameter
		/// </summary>
		protected string m_defaultValue = null;

		/// <summary>
		/// Whether this parameter is enabled or not. If a parameter is not enabled, it will
		/// not perform any substitutions, and will appear greyed out in the UI
		/// </summary>
		protected bool m_enabled = true;

		/// <summary>
		/// The description of this parameter
		/// </summary>
		protected string m_description = null;

		/// <summary>
		/// The parameter scope. Used primarily by query items to determine
		/// which parameters should be substituted at which time
		/// </summary>
		protected ParameterScope m_scope = ParameterScope.Local;

		/// <summary>
		/// Whether this parameter will be substituted in query values of not.
		/// </summary>
		protected bool m_isSubstituted = true;

		/// <summary>
		/// True while the dependent parameters are being substituted into the value
		/// </summary>
		protected bool areRecursingDependencies = false;

		/// <summary>
		/// The parameters referenced by this parameter's value
		/// </summary>
		protected ArrayList dependentParameters;

		#endregion ####### END MEMBER VARIABLES #######

		/// <summary>
		/// Construct an instance of this class with a name
		/// </summary>
		/// <param name="name">The name of this parameter</param>
		public Parameter(string name)
		{
			m_name = name;
			m_enabled = true;
            dependentParameters = new ArrayList();
		}

		/// <summary>
		/// Constructs a generic parameter
		/// </summary>
		public Parameter()
		{
            dependentParameters = new ArrayList();
		}

		/// <summary>
		/// Construct an instance of this class with a default value
		/// </summary>
		/// <param name="name">The name of this parameter</param>
		/// <param name="defaultValue">The default value to use for this parameter</param>
		public Parameter(string name, string defaultValue)
		{
            m_name = name;
			m_enabled = true;
			m_defaultValue = defaultValue;
            dependentParameters = new ArrayList();

		}

		/// <summary>
		/// Set the name. Used in ParameterEditor
		/// </summary>
		/// <param name="name"></param>
		internal void SetName(string name)
		{
			m_name = name;
		}

		/// <summary>
		/// Gets the substitution name for this parameter
		/// </summary>
		public string SubstituteName
		{
			get
			{
				return DelimiterStart + Name + DelimiterEnd;
			}
		}

		/// <summary>
		/// Gets or sets the substitution scope for this parameter
		/// </summary>
		public ParameterScope Scope
		{
			get
			{
				return m_scope;
			}
			set
			{
				m_scope = value;
			}
		}

		/// <summary>
		/// The substitution value of this parameter (not including the full name)
		/// </summary>
		public virtual string Value
		{
			get
			{
				if (!IsFilled)
					throw new ApplicationException("Tried to get the value of a parameter when none were given.");

				// If Value exists, use it; otherwise use the default value.
				string val = (m_value != null) ? m_value : m_defaultValue;

				// Now do cascading parameter filling.
				// I.e. if the value contains references to other parameters, read the correct values for those params and insert them 
				// into val.
                if( ! areRecursingDependencies )
                {
                    areRecursingDependencies = true;
                    foreach (Parameter param in dependentParameters)
                    {
                        val = param.SubstituteValue(val);
                    }
                    areRecursingDependencies = false;
                }

				return val;
			}
			set
			{
				m_value = value;
			}
		}

		/// <summary>
		/// The default value of this parameter
		/// </summary>
		public virtual string DefaultValue
		{
			get
			{
				return m_defaultValue;
			}
		}

		/// <summary>
		/// Gets or sets the type of the value (if it is constrained to a type)
		/// </summary>
		public SqlDbType ValueType
		{
			get
			{
				return m_valueType;
			}
			set
			{
				m_valueType = value;
			}
		}

		/// <summary>
		/// Returns this parameter's value as a SqlType (for SqlParameter purposes)
		/// </summary>
		public virtual object ValueAsSqlObject
		{
			get
			{
				object result;
				string theVal = Value;

				if (ValueType == SqlDbType.Variant)
				{
					result = theVal;
				}
				else
				{
					result = StringToSqlType(theVal, ValueType);
				}

				return result;
			}
		}

		/// <summary>
		/// The name of the parameter type (constant)
		/// </summary>
		public virtual string ParameterType
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the user-friendly string of what kind of parameter this is
		/// </summary>
		public virtual string ParameterTypeDescription {
			get { return "Parameter"; }
		}

		/// <summary>
		/// True if a value or default value for this parameter has been provided.
		/// </summary>
		public virtual bool IsFilled
		{
			get
			{
				if (m_value == null && m_defaultValue == null)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// True if this parameter has a value and it is valid. This does not just mean
		/// it is filled - it also verifies that the value provided satisfies any constraints
		/// on the value.
		/// </summary>
		public virtual bool IsValid
		{
			get
			{
				if (!IsFilled)
					return false;
				else
				{
					if (ValueType != SqlDbType.Variant)
					{
						// This will throw a FormatException if the string was not parsable in
						// the target format
						try
						{
							object o = StringToSqlType(Value, m_valueType);
						}
						catch (FormatException)
						{
							throw new BrireRenBadFormatException(Name);
						}
					}
					return true;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether this parameter is enabled or not. Being disabled prevents
		/// it from performing substitutions.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return m_enabled;
			}
			set
			{
				m_enabled = value;
			}
		}

		/// <summary>
		/// Gets or sets the description of the parameter. Can be used to give the user hints
		/// about information to be provided for this parameter.
		/// </summary>
		public string Description
		{
			get
			{
				return m_description;	
			}
			set
			{
				m_description = value;
			}
		}

		/// <summary>
		/// Returns the name of the ctrl to use to edit these params in the parameters view
		/// </summary>
		public virtual string PresentationControl {
			get { return "Brareza.NS.UI.Controls.ParamControls.ParameterCtrl"; }
		}

		/// <summary>
		/// Returns the assembly containing the edit control.
		/// </summary>
		public virtual string PresentationControlAssembly {
			get { return "Brareza"; }
		}

		public virtual string EditControl {
			get { return string.Empty; }
		}

		/// <summary>
		/// Does the actual substitution by replacing SubstituteName with Value and returns the modified string
		/// </summary>
		/// <param name="input">The string to substitute SubstituteName with Value in.</param>
		/// <returns></returns>
		public virtual string SubstituteValue(string input)
		{
			if (!Enabled)
			{
				return input;
			}

			string noEscapedPercents = input.Replace("\\%", "{PERCENT_DELIMITER}");
			string substitutionValue = Value;

            substitutionValue = FixQuotesForSub(substitutionValue, m_valueType);

            string replacedNames = ""; 
            if (m_valueType != SqlDbType.Variant)
            {
                replacedNames = noEscapedPercents.Replace("'" + SubstituteName + "'", substitutionValue);
            }
            else
            {
                replacedNames = noEscapedPercents;
            }
            string finalString = replacedNames.Replace(SubstituteName, substitutionValue);
			string replacedPercents = finalString.Replace("{PERCENT_DELIMITER}", "\\%");

			return replacedPercents;
		}

		/// <summary>
		/// Helper method that fixes quotation problems.  Basically, this makes sure that all strings are 
		/// wrapped properly.
		/// </summary>
		/// <returns>The semublimable string</returns>
		protected static string FixQuotesForSub(string val, SqlDbType valType)
		{
			string v = val;

			if (valType != System.Data.SqlDbType.Variant)
			{
				// Strip off the special quotes if any
				if (v.StartsWith("'") && v.EndsWith("'"))
					v = v.Substring(1, v.Length - 2);

				// Escape all the single quotes
				v = v.Replace("'", "''");
			}

			// Wrap quotes around the value if necessary
			switch (valType)
			{
				case SqlDbType.Text:
				case SqlDbType.VarChar:
				case SqlDbType.NText:
				case SqlDbType.NVarChar:
				case SqlDbType.NChar:
				case SqlDbType.Char:
				{
					// We need to surround the value in quotes
					v = "'" + v + "'";
					break;
				}

				case SqlDbType.DateTime:
				case SqlDbType.SmallDateTime:
				{
					// Convert the value passed in into a Euro date (so it can be passed into the db).
					string dateString = DateTime.Parse(v).ToString(sqlUniversalTimeFormat120);
					v =  "Convert(DateTime, '" + dateString + "', 120)";
					break;
				}

				case SqlDbType.BigInt:
				case SqlDbType.Decimal:
				case SqlDbType.Float:
				case SqlDbType.Int:
				case SqlDbType.Money:
				case SqlDbType.Real:
				case SqlDbType.SmallInt:
				case SqlDbType.SmallMoney:
				case SqlDbType.TinyInt:
				{
					// Numeric values are bare.
					v = Decimal.Parse(v).ToString();	// Makes sure it really is numeric. No nastiness.
					break;
				}

				case SqlDbType.UniqueIdentifier:
				{
					// Uniqueidentifiers are surrounded by single quotes (') Not double (")
					v = "'" + v + "'";
					break;
				}
			}

			return v;
		}

		/// <summary>
		/// 120 is the constant used for the Style parameter
		/// of the Convert function.  This is the SQL visible string for the different "styles", which are actually
		/// represented by an internal number.
		///
		/// Style number 120 is defined as format "yyyy-MM-dd HH:mm:ss" for acceptance at the GMT locale.
		/// </summary>
		private const string sqlUniversalTimeFormat120  = "yyyy-MM-dd HH\\:mm\\:ss";

		/// <summary>
		/// A helper method that takes a string and a SqlDbType and constructs (and casts) a SqlType from
		/// the given values
		/// </summary>
		/// <param name="s">The string value</param>
		/// <param name="type">A SqlDbType specifying the result type</param>
		/// <returns></returns>
		protected static object StringToSqlType(string s, SqlDbType type)
		{
			switch (type)
			{
				case SqlDbType.DateTime: // careful with Mix
				case SqlDbType.SmallDateTime:
				{
					return new SqlDateTime(DateTime.Parse(s));
				}
				case SqlDbType.BigInt:
				{
					return SqlInt64.Parse(s);
				}
				case SqlDbType.Decimal:
				{
					return SqlDecimal.Parse(s);
				}
				case SqlDbType.TinyInt:
				{
					return SqlByte.Parse(s);
				}
				case SqlDbType.Real:
				{
					return SqlSingle.Parse(s);
				}
				case SqlDbType.Float:
				{
					return SqlDouble.Parse(s);
				}
				case SqlDbType.SmallInt:
				{
					return SqlInt16.Parse(s);
				}
				case SqlDbType.Int:
				{
					return SqlInt32.Parse(s);
				}
				case SqlDbType.Money: // careful with Mix
				case SqlDbType.SmallMoney:
				{
					return SqlMoney.Parse(s);
				}
				case SqlDbType.Char:
				case SqlDbType.NChar:
				case SqlDbType.NText:
				case SqlDbType.NVarChar:
				case SqlDbType.Text:
				case SqlDbType.VarChar:
				{
					return new SqlString(s);
				}
				case SqlDbType.UniqueIdentifier:
				{
					return SqlGuid.Parse(s);
				}
				default:
				{
					return new SqlString(s);
				}
			}
		}


		/// <summary>
		/// Converts the parameter to a parameter part of a query string
		/// </summary>
		/// <returns></returns>
		public virtual string ToQueryString(bool isGlobal)
		{
			string prefix = isGlobal ? QueryGlobalPrefix : "";
			string val = Brareza.Common.Escaping.Escape(Value, EscapeFor.XmlAttribute);
			return string.Format("{0}{1}={2}", prefix, Name, val);
		}

		/// <summary>
		/// A parameter can refer to other parameters by including their names
		/// in its value (surrounded by delimiters).  Because of this, 
		/// whenever a parameter is modified, we have to make sure that any parameters
		/// that reference it are informed of these changes.  To do this, create a link
		/// between the two parameters, then whenever the second parameter's value changes,
		/// it can update all of it's dependent parameters.
		///
		/// Whenever you add a new parameter to a item's parameter collection, you must also
		/// add it to the dependency list of all the other parameters, so that if the new parameter
		/// is referenced in the value of any of these parameters, it will be updated properly.
		///
		/// Call this function on a parameter to add a new dependent parameter.
		/// 
		/// </summary>
		/// <param name="p">The Parameter that should have its dependencies updated.</param>
		public void UpdateParameterDependencies (Parameter p)
		{
			if (!dependentParameters.Contains(p))
			{
				if (this.IsDependentOn(p))
				{
					dependentParameters.Add(p);
				}
			}
		}


		/// <summary>
		/// Remove a dependency from a parameter dependency list.
		/// </summary>
		/// <param name="depParam">The dependency to remove</param>
		public void RemoveParameterDependencies(Parameter depParam)
		{
			dependentParameters.Remove(depParam);
		}

		/// <summary>
		/// Clear all of the parameter dependencies
		/// </summary>
		public void ClearParameterDependencies()
		{
			dependentParameters.Clear();
		}

		/// <summary>
		/// Test if this parameter depends on the given one. 
		/// Can be overridden to test more complicated situations
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		protected virtual bool IsDependentOn(Parameter p)
		{
			if (!IsFilled)
				return false;

			// By default, we check for the given parameters' substitution name within our value
			string val = this.Value;

			if (val != null)
			{
				if (val.IndexOf(p.SubstituteName) != -1)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		///  Common ToXml attributes.  Can be overridden to allow more xml attributes.  Called from ToXml
		/// </summary>
		/// <param name="xw"></param>
		protected virtual void ToXmlContent( XmlWriter xw )
		{
			xw.WriteAttributeString("name", this.Name);

			if (!m_enabled)
			{
				xw.WriteAttributeString("enabled", "false");
			}

            if (IsSubstituted)
            {
                xw.WriteAttributeString("substituted", "true");
            }

			if ( m_defaultValue != null )
			{
				xw.WriteStartElement("default");
				xw.WriteCData( m_defaultValue );
				xw.WriteEndElement();
			}

			if ( !String.IsNullOrEmpty(Description) )
			{
				xw.WriteStartElement("description");
				xw.WriteCData( Description );
				xw.WriteEndElement();
			}

			if ( m_valueType != SqlDbType.Variant )
			{
				xw.WriteStartElement("valueType");
				xw.WriteCData( ((object)m_valueType).ToString() );
				xw.WriteEndElement();
			}
		}

		public virtual void ToXml( XmlWriter xw )
		{
			xw.WriteStartElement( "parameter" );
			ToXmlContent( xw );
			xw.WriteEndElement();
		}

		public virtual void FromXml( XmlNode xml )
		{
			// Grab required attribute values
			XmlAttribute name = xml.Attributes["name"];
			if ( name == null ) { throw new BrireRenException( "Malformed Parameter Xml, missing name: " + xml.InnerText ); }


			XmlNode val = xml.SelectSingleNode("value");
			
			XmlNode valueType = xml.SelectSingleNode("valueType");

			XmlNode defaultValue = xml.SelectSingleNode("default");

			XmlNode description = xml.SelectSingleNode("description");

			XmlAttribute subAttrib = xml.Attributes["substituted"];

			XmlAttribute enabled = xml.Attributes["enabled"];

			XmlAttribute visible   = xml.Attributes["visible"];

			m_name = name.Value;

			if ( defaultValue != null )
			{
				m_defaultValue = defaultValue.InnerText;
			}
			else if ( val != null ) // support older parameters
			{
				m_defaultValue = val.InnerText;
			}
			else  m_defaultValue = null;

			if ( enabled != null )
			{
				m_enabled = enabled.Value.ToLower() != "false";
			}
			else
			{
				m_enabled = true;
			}

			if ( subAttrib != null )
			{
				IsSubstituted = (subAttrib.Value.ToLower() != "false");
			}
			else
			{
				IsSubstituted = false;
			}

			if ( description != null )
			{
				m_description = description.InnerText;
			}

			if ( valueType != null )
			{
				m_valueType = (SqlDbType)Enum.Parse( typeof(SqlDbType) , valueType.InnerText , true );
			}
			else
			{
				// try that pesky display attribute
				XmlAttribute display = xml.Attributes["display"];
				if ( display != null )
				{
					switch(display.Value.ToLower())
					{
						case "string":
						{
							m_valueType = SqlDbType.NVarChar;
							break;
						}
						case "number":
						{
							m_valueType = SqlDbType.Decimal;
							break;
						}
						case "datetime":
						{
							m_valueType = SqlDbType.DateTime;
							break;
						}
						default:
						{
							m_valueType = SqlDbType.Variant;
							break;
						}
					}
				}
			}
		}

		#region ### Properties ###

		/// <summary>
		/// Gets/Sets the name of this Parameter
		/// </summary>
		public string Name {
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		#endregion### Properties ###

		/// <summary>
		/// The text placed before a parameter name in its substitution name
		/// </summary>
		public static string DelimiterStart = "%";

		/// <summary>
		/// The text placed after a parameter name in its substitution name
		/// </summary>
		public static string DelimiterEnd = "%";

		/// <summary>
		/// The prefix given to global parameters in a query string
		/// </summary>
		public static string QueryGlobalPrefix = "global_";
	}
}
