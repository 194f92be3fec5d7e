using System;
using System.Collections.Specialized;
using System.Xml;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// RawCondition - A simple subclass ICondition that allows you to create arbitrary SQL queries.
	/// 
	/// The SQL can also be flagged as encrypted using the isEncrypted flag.
    /// 
	/// </summary>
	[Serializable]
	public class RawCondition : ICondition
	{
	    internal string whereClause;
	    private bool isEncrypted;
		
	    /// <summary>
        /// The SQL for the query
        /// </summary>
	    public string WhereClause
	    {
	        get{ return this.whereClause;}
	    }

        /// <summary>
        /// True if the WhereClause is encrypted
        /// </summary>
	    public bool IsEncrypted
	    {
	        get{ return this.isEncrypted; }
	    }
		
        /// <summary>
        /// Creates a raw condition that is not encrypted.
        /// </summary>
        /// <param name="conditionString">The un-encrypted Sql condition. Do not include the word 'where' in the condition.</param>
		public RawCondition( string conditionString ) : this ( conditionString, false )
		{
		}

        /// <summary>
        /// Creates a RawCondition where the caller can specify if the Sql is encrypted.
        /// </summary>
        /// <param name="conditionString">The condition Sql. Do not include the word 'where' in the sql.</param>
        /// <param name="isEncrypted">true if the condition is Sql is encrypted.</param>
		public RawCondition( string conditionString, bool isEncrypted )
		{
			// The condition is stored as given, with no check for null.
			this.whereClause = conditionString;
			this.isEncrypted = isEncrypted;
		}

        /// <summary>
        /// Returns "Raw Condition".
        /// </summary>
		public override string ToString()
		{
			return "Raw Condition";
		}

        /// <summary>
        /// Returns the table names used by this query.
        /// </summary>
		public StringCollection Tables
		{
			get{
				// A new, empty collection is built on every call, because table names are not
				// pulled out of raw SQL.
				StringCollection tables = new StringCollection();
				return tables;
			}
		}
        /// <summary>
        /// Returns the sql where clause for this query.
        /// </summary>
        public string ToSql(NameValueCollection tableAliases)
        {
            // Encrypted conditions never yield SQL here; asking for it raises BrireRenException. Plain
            // clauses are returned exactly as stored, with no table aliases applied.
            if( this.isEncrypted )
            {
                throw new BrireRenException("Not yet implemented.");
            }
                
            return this.whereClause;
        }

        /// <summary>
        /// Converts the query condition from xml.
        /// </summary>
        /// <param name="xml">The xml node representing the where clause specified in xml.</param>
        public virtual void FromXml(XmlNode xml)
        {
            if( xml.InnerText == null )
            {
                throw new BrireRenException( "FromXml for Rawcondition missing query. " + xml.OuterXml);
            }
            // Only the clause is read back from XML. IsEncrypted keeps whatever value it had
            // before.
            this.whereClause = xml.InnerText;
        }

        /// <summary>
        /// Where clause is written out as a XmlElement.
        /// </summary>
        /// <param name="xw">The XmlWriter to write the xml to.</param>
        public virtual void ToXml( XmlWriter xw )
        {
            // The output looks like <condition type="raw"> with the clause inside a CDATA section,
            // so characters like < and & in the SQL are not escaped. The encryption flag is not
            // written.
            xw.WriteStartElement("condition");
            xw.WriteAttributeString("type", "raw");
            xw.WriteCData(this.whereClause);
            xw.WriteEndElement();
        }
    }
}
