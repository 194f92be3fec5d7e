/*
 * Holds a prompt parameter whose choices come either from a fixed list written as
 * "name;value|name;value" or from a SQL query run under the server-internal identity. Contents
 * builds the choices once and caches them. Each time it runs, it also settles m_value and
 * mSelectedIndex: to the entry matching the current value, else the entry matching the default,
 * else the first entry. Value and IsFilled read Contents, so reading either of them can run the
 * query. ToXmlContent and FromXml carry the list type, the list or query text, and the selected
 * index.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.Parameters;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using System.Resources;

namespace Brareza.NS.StandardItems.Query {
	/// <summary>
	/// Summary description for DropdownParameter.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
    [Serializable]
    [Guid("B9BEDB1D-A866-4d1b-8C07-51688EAA6570")]
	public class DropdownParameter : PromptableParameter {

		/// <summary>
		/// Pipe-separated entries, each either "name" or "name;value"; for example "Red;1|Blue"
		/// gives Red→1 and Blue→Blue.
		/// </summary>
		private string              mFixedList       = "";
		private string              mQuery           = "";
		/// <summary>
		/// Cache of the parsed or queried choices, built on the first read of Contents, or replaced
		/// through its setter.
		/// </summary>
		private NameValueCollection mContents        = null;
		private bool                mIsFixedList     = false;
		/// <summary>
		/// Holds -1 until Contents or FromXml picks an entry; ToXmlContent writes it only when it
		/// is not -1.
		/// </summary>
		private int                 mSelectedIndex   = -1;

		/// <summary>
		/// Stores only the text that matches the type; the other field keeps its "" initial value.
		/// </summary>
		public DropdownParameter( string name, string prompt, DropdownType type, string fixedlist, string sqlquery) : base (name,prompt) {

			mIsFixedList   = (type == DropdownType.FixedList);

			if (mIsFixedList) mFixedList  = fixedlist; 
			else              mQuery      = sqlquery;
		}

		/// <summary>
		/// Unlike the constructor above, this one stores both the list and the query whatever the
		/// type is.
		/// </summary>
		public DropdownParameter( string name, string prompt, DropdownType type, string fixedlist, string sqlquery, string defaultValue) : base (name,prompt,defaultValue) {

			mIsFixedList   = type == DropdownType.FixedList;

			mFixedList  = fixedlist;
			mQuery      = sqlquery;
		}

		public DropdownParameter() {}

		public DropdownType Type {

			get {
				if (mIsFixedList) return DropdownType.FixedList;
				else              return DropdownType.SqlQuery;
			}
		}

		public override string ParameterType{

			get {
				return "dropdown";
			}
		}

		/// <summary>
		/// ParameterTypeDescription is a short description of the ParameterType, like "DropDown" is the description of ParameterType "dropdown".
		/// </summary>
		public override string ParameterTypeDescription {

			get {
				return "DropDown";
			}
		}

		public override string Value {
			get {

				 // Only when neither a value nor a default exists is a choice picked here;
				 // otherwise base.Value decides.
				 if (base.m_value == null && base.m_defaultValue == null) {

					if (Contents.Count > 0) {
                        // Uses the selected index if one is set, else the first entry.
                        m_value = Contents[mSelectedIndex > -1 ? mSelectedIndex : 0];
					} else {

						BrarezaResourceManager resourceManager = new Brareza.NS.Utilities.BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
						// The placeholder goes into the cached collection before the throw, so
						// later reads of Contents return that single entry.
						Contents.Add("no results", "NS_Internal_Null");
						throw new BrireRenNullQueryException (String.Format(resourceManager.GetString("Param With No Values"), PromptValue));
					}
				}
				return base.Value;
			}

            set
            {
                base.Value = value;
            }
		}

		public override  bool IsFilled {
			get {
				// Reads Contents only when no value or default is set, and that read may run the
				// query.
				return !(base.m_defaultValue == null && base.m_value == null) ||
					Contents.Count > 0;
			}
		}

		public virtual bool IsFixedList {
			get {
				return mIsFixedList;
			}
		}

		public NameValueCollection Contents {

			get {

				// Once built, the same collection is returned and the query doesn't run again
				// until the setter replaces it.
				if (mContents != null) 
					return mContents;

				mContents = new NameValueCollection();

				if (mIsFixedList) {

					string[] parts = mFixedList.Split('|');

					foreach (string entry in parts) {

						// An entry with more than one ';' uses only its first two parts as name
						// and value.
						string[] entryParts = entry.Split(';');

						if (entryParts.Length == 1) { mContents.Add( entryParts[0], entryParts[0]); }
						else { mContents.Add( entryParts[0], entryParts[1]); }
					}
				}
				else {

					if (mQuery == null) throw new BrireRenException("No contents or queries defined for DropDownParameter.");

					string queryExpanded = mQuery;

					// The flag stops a nested read of Contents during substitution from
					// substituting again, which would otherwise recurse through the dependent
					// parameters.
					if (!areRecursingDependencies) {
						//Substitute Dependent Parameters
						areRecursingDependencies = true;
						foreach(Parameter dep in dependentParameters) {
							queryExpanded = dep.SubstituteValue(queryExpanded);
						}
						areRecursingDependencies = false;
					}

					DataTable dt = new DataTable();

					try {

						using (DatabaseContext myContext = DatabaseContext.GetContext(ContextIdentity.ServerInternal)) {
						
							SqlDataAdapter adp = (SqlDataAdapter) myContext.CreateDataAdapter(queryExpanded);

							adp.Fill(dt);
						}

					} catch (SqlException e) {

                        // SQL Server error 208 means an invalid object name, so a missing table or
                        // view gets its own exception type.
                        if (e.Number == 208)
                            throw new BrireRenSqlMissingObjectException(e);

						// The log shows mQuery as written, before dependent values are substituted
						// into it.
						EventLog.ReportError(String.Format("query for table parameter '{0}', query: '{1}' exception: {2} "
							, Name, mQuery, e.ToString()), "DropdownParameter/Contents");
						throw new BrireRenParametersQueryFailed(this, e);
					}

					foreach (DataRow dr in dt.Rows) {

						// With two or more columns, the first is the name and the second the
						// value; with one column, both use the first.
						if (dt.Columns.Count > 1) { mContents.Add( dr[0].ToString() , dr[1].ToString()); }
						else { mContents.Add( dr[0].ToString() , dr[0].ToString()); }
					}
				}
				// Matching compares values (mContents[i]), not names, after trimming and lowering
				// both sides; for example a value " blue " with values "Red","Blue" matches index
				// 1 and becomes "Blue".
				if (mContents.Count > 0) {

                    if (m_value != null)
                    {
                        // Let's chck to see if we can find it in the list. Otherwise set it to
                        // the first element.

                        int i = 0;
                        bool found = false;
                        string value = m_value.Trim().ToLower();

                        for (; i < mContents.Count; i++)
                        {

                            string valueCompare = mContents[i].Trim().ToLower();

                            if (value == valueCompare)
                            {
                                found = true;
                                m_value = mContents[i];
                                mSelectedIndex = i;
                                break;
                            }
                        }

                        // A value not in the list falls back to the first entry.
                        if (!found)
                        {
                            m_value = mContents[0];
                            mSelectedIndex = 0;
                        }
                    }
                    else if (m_defaultValue == null)
                    {
                        m_value = mContents[0];
                        mSelectedIndex = 0;
                    }
                    else
                    {
                        //Set the default index
                        int i = 0;
                        string value = m_defaultValue.Trim().ToLower();

                        for (; i < mContents.Count; i++)
                        {
                            string valueCompare = mContents[i].Trim().ToLower();

                            if (value == valueCompare)
                            {
                                m_value = mContents[i];
                                mSelectedIndex = i;
                                break;
                            }
                        }
                        // i reaches Count only when the loop ends without a match, so the default
                        // was not found.
                        if (i == mContents.Count)
                        {
                            m_value = mContents[0];
                            mSelectedIndex = 0;
                        }
                    }
                }
				return mContents;
			}

			set {
				mContents   = value;
			}
		}

		public override string DisplayString{

			get {

				if (mIsFixedList) return mFixedList;
				else              return mQuery;
			}
		}

		/// <summary>
		/// The text check is a plain substring search for the other parameter's SubstituteName;
		/// only the fixed-list branch falls back to the base check.
		/// </summary>
		protected override bool IsDependentOn(Parameter p) {

			if (mIsFixedList) {
				if ((mFixedList != null) && (mFixedList.IndexOf(p.SubstituteName) != -1) ) {
					return true;
				} else return base.IsDependentOn(p);
			} else {
				if ((mQuery != null) && (mQuery.IndexOf(p.SubstituteName) != -1) ) {
					return true;
				} else return false;
			}
		}

		public override void ToXml(XmlWriter xw) {
			
			xw.WriteStartElement("parameter");
			xw.WriteAttributeString("type", ParameterType);
			ToXmlContent(xw);                        
			xw.WriteEndElement();
		}

		protected override  void ToXmlContent(XmlWriter xw) {
			// The listType attribute is written before calling base, because XmlWriter needs
			// attributes written before any child element.
			xw.WriteAttributeString("listType", mIsFixedList ? "fixedlist" : "queryresults");                   
			base.ToXmlContent (xw);

			if (mIsFixedList) {
				xw.WriteStartElement("fixedList");
				xw.WriteCData(mFixedList);
				xw.WriteEndElement();
			}
			else {
				xw.WriteStartElement("query");
				xw.WriteCData(mQuery);
				xw.WriteEndElement();
			}

			if (mSelectedIndex != -1) {
				xw.WriteElementString("selectedIndex", mSelectedIndex.ToString());
			}
		}

		/// <summary>
		/// When the listType attribute is missing, mIsFixedList keeps its current value.
		/// </summary>
		public override  void FromXml(XmlNode xml) {

			XmlNodeList nodes = null;

			base.FromXml (xml);

			XmlAttribute attr = xml.Attributes["listType"];
			if (attr != null)
			{
				mIsFixedList = (attr.Value.ToString().ToLower() == "fixedlist" ? true : false) ;
			}
			if (mIsFixedList) {
				XmlNode mNode = xml.SelectSingleNode("fixedList");
				if(mNode != null)
				{
					mFixedList = mNode.InnerText;
				}
				else
				{
					// When there is no fixedList element, "option" children are joined with '|'
					// and appended to any text mFixedList already holds.
					nodes = xml.SelectNodes("option");
					string sep = "";
					foreach(XmlNode node in nodes) {
						mFixedList += sep + node.InnerText;
						sep = "|";
					}
				}
			} else {
				// When there is no "query" element, the first "option" element is used as the
				// query text.
				XmlNode mNode = xml.SelectSingleNode("query");
				if (mNode == null)
					mNode = xml.SelectSingleNode("option");
				mQuery = mNode.InnerText;
			}
			XmlNode selectedIndex = xml.SelectSingleNode("selectedIndex");
			if (selectedIndex != null) {
				// A selectedIndex that isn't an integer makes Convert.ToInt32 throw.
				mSelectedIndex = Convert.ToInt32(selectedIndex.InnerText);
			}
		}
	}
}
