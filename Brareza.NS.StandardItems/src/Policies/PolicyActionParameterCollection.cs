/*
 * Keeps an ordered list of PolicyActionParameter objects and writes it to or reads it from XML.
 * Each parameter becomes a policyActionParameter element with name, sourceType and sourceField
 * attributes, all inside one policyActionParameters element. ToXml and SaveState write this same
 * format, and FromXml and RestoreState read it back. Any failure in these four methods is rethrown
 * as a BrireRenException whose message comes from a lazily created resource manager.
 */
using System;
using System.Collections;
using System.Xml;

using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.Serialization;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Policies
{
    /// <summary>
	/// Collection of policy action parameters.
	/// </summary>
	[Serializable]
	public class PolicyActionParameterCollection : System.Collections.CollectionBase
	{
		#region Data members
		/// <summary>
		/// Marked NonSerialized, so after the collection is deserialized this is null; the
		/// ResourceMgr getter creates it again the first time an error message is needed.
		/// </summary>
		[NonSerialized]
		private BrarezaResourceManager m_resMgr = null;
		#endregion		

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="PolicyActionParameterCollection"/> class.
		/// </summary>
		public PolicyActionParameterCollection()
		{
		}
		#endregion

        #region Collection Members
        /// <summary>
        /// Returns the index the parameter was stored at. Duplicates are kept, and CollectionBase
        /// rejects null here and in the indexer setter with an ArgumentNullException.
        /// </summary>
        public int Add( PolicyActionParameter parameter )
        {
            return List.Add( parameter );
        }

        public bool Contains( PolicyActionParameter parameter )
        {
            return List.Contains( parameter );
        }

        public int IndexOf( PolicyActionParameter parameter )
        {
            return List.IndexOf( parameter );
        }

        public void Insert( int index, PolicyActionParameter parameter )
        {
            List.Insert( index, parameter );
        }

        /// <summary>
        /// CollectionBase throws ArgumentException when the parameter is not in the list. Contains
        /// and IndexOf match entries through Equals.
        /// </summary>
        public void Remove( PolicyActionParameter parameter )
        {
            List.Remove( parameter );
        }

        /// <summary>
        /// The getter casts, so an entry that is not a PolicyActionParameter fails here with
        /// InvalidCastException.
        /// </summary>
        public PolicyActionParameter this[ int index ]
        {
            get { return ( PolicyActionParameter ) List[ index ]; }
            set { List[ index ] = value; }
        }
        #endregion

		#region Private members
		private BrarezaResourceManager ResourceMgr
		{
			get
			{ 
				// The lock makes threads share one resource manager instead of each building its
				// own when the field is still null.
				lock(this)
				{
					if (null == m_resMgr)
					{
						m_resMgr = new BrarezaResourceManager( typeof( MsgHandlerStrings ) );
					}
				}
				return m_resMgr;
			}
		}

		#endregion

		#region Publics
		/// <summary>
		/// Serializes contents to XML stream.
		/// </summary>
		/// <param name="xmlBuilder">Stream in which to do the serialization.</param>
		public void ToXml   ( XmlWriter xmlBuilder )
		{
			try
			{
				// For example, two parameters give one policyActionParameters element holding two
				// empty policyActionParameter elements that carry only attributes.
				xmlBuilder.WriteStartElement("policyActionParameters");
				foreach(PolicyActionParameter actionParam in List)
				{
					xmlBuilder.WriteStartElement("policyActionParameter");
					xmlBuilder.WriteAttributeString("name", actionParam.Name );

					// A SourceType outside these six cases writes no sourceType attribute. On
					// reading, GetAttribute then returns an empty string, which matches no name
					// and leads to the warning path.
					switch ( actionParam.SourceType )
						{
						case PolicyActionParameterType.DataSet:
							xmlBuilder.WriteAttributeString("sourceType", "DataSet" );
							break;
						case PolicyActionParameterType.Environment:
							xmlBuilder.WriteAttributeString("sourceType", "Environment" );
							break;
						case PolicyActionParameterType.ItemProperty:
							xmlBuilder.WriteAttributeString("sourceType", "ItemProperty" );
							break;
						case PolicyActionParameterType.MessageXml:
							xmlBuilder.WriteAttributeString("sourceType", "MessageXml" );
							break;
						case PolicyActionParameterType.Registry:
							xmlBuilder.WriteAttributeString("sourceType", "Registry" );
							break;
						case PolicyActionParameterType.Global:
							xmlBuilder.WriteAttributeString("sourceType", "Global" );
							break;					
						}


					xmlBuilder.WriteAttributeString("sourceField", actionParam.SourceField );
					xmlBuilder.WriteEndElement();
				}
				xmlBuilder.WriteEndElement();
			}
			catch( Exception ex )
			{
				// The inner exception's message is put into the resource text and the original
				// exception is kept as the cause, so the XmlWriter failure can still be traced.
				throw new BrireRenException( String.Format( ResourceMgr.GetString("errParamsToXml"), ex.Message), ex );
			}
		}

		/// <summary>
		/// Deserializes contents from XML.
		/// </summary>
		/// <param name="paramsElement">XML to read from.</param>
		public void FromXml ( XmlElement paramsElement )
		{
			try
			{
				// The list is cleared before parsing. A null element leaves it empty, and a
				// failure part way through leaves only the parameters read so far.
				Clear();
				if (null != paramsElement )
				{
					// The path finds policyActionParameters only as a child of paramsElement or of
					// a deeper node, so callers pass the parent of the element ToXml wrote.
					// Passing that element itself would match nothing. Every nested match is read,
					// in document order.
					XmlNodeList actionParamList = paramsElement.SelectNodes(".//policyActionParameters/policyActionParameter");
					foreach(XmlElement actionParamElem in actionParamList)
					{
						PolicyActionParameter actionParam = new PolicyActionParameter();
						actionParam.Name=actionParamElem.GetAttribute("name");
						actionParam.SourceField=actionParamElem.GetAttribute("sourceField");

						string sSourceType = actionParamElem.GetAttribute("sourceType");
						// The last argument makes the comparison case-insensitive, so "dataset"
						// and "DATASET" both map to DataSet.
						if ( string.Compare(sSourceType, "DataSet", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.DataSet;
						else if ( string.Compare(sSourceType, "Environment", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.Environment;
						else if ( string.Compare(sSourceType, "ItemProperty", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.ItemProperty;
						else if ( string.Compare(sSourceType, "MessageXml", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.MessageXml;
						else if ( string.Compare(sSourceType, "Registry", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.Registry;
						else if ( string.Compare(sSourceType, "Global", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.Global;
						else
						{
							// An unknown or missing sourceType only logs a warning. The parameter
							// is still added and keeps the SourceType a new PolicyActionParameter
							// starts with.
							EventLog.ReportWarning(string.Format(ResourceMgr.GetString("wrnInvalidParamSrc"),
								sSourceType), "MessageHandlerParameterCollection.FromXml()");
						}

						Add(actionParam);
					}
				}

			}
			catch( Exception ex )
			{
				throw new BrireRenException( string.Format(ResourceMgr.GetString("errParamsFromXml"), ex.Message), ex );
			}
		}

		/// <summary>
		/// Saves current state
		/// </summary>
		public void SaveState( XmlWriter xmlBuilder )
		{
			// Writes exactly the same elements and attributes as ToXml, so RestoreState and
			// FromXml can read each other's output.
			try
			{
				xmlBuilder.WriteStartElement("policyActionParameters");
				foreach(PolicyActionParameter actionParam in List)
				{
					xmlBuilder.WriteStartElement("policyActionParameter");
					xmlBuilder.WriteAttributeString("name", actionParam.Name );

					switch ( actionParam.SourceType )
					{
						case PolicyActionParameterType.DataSet:
							xmlBuilder.WriteAttributeString("sourceType", "DataSet" );
							break;
						case PolicyActionParameterType.Environment:
							xmlBuilder.WriteAttributeString("sourceType", "Environment" );
							break;
						case PolicyActionParameterType.ItemProperty:
							xmlBuilder.WriteAttributeString("sourceType", "ItemProperty" );
							break;
						case PolicyActionParameterType.MessageXml:
							xmlBuilder.WriteAttributeString("sourceType", "MessageXml" );
							break;
						case PolicyActionParameterType.Registry:
							xmlBuilder.WriteAttributeString("sourceType", "Registry" );
							break;
						case PolicyActionParameterType.Global:
							xmlBuilder.WriteAttributeString("sourceType", "Global" );
							break;					
					}


					xmlBuilder.WriteAttributeString("sourceField", actionParam.SourceField );
					xmlBuilder.WriteEndElement();
				}
				xmlBuilder.WriteEndElement();
			}
			catch( Exception ex )
			{
				throw new BrireRenException( String.Format( ResourceMgr.GetString("errParamsToXml"), ex.Message), ex );
			}
		}

		/// <summary>
		/// Restores saved state
		/// </summary>
		public void RestoreState ( XmlElement paramsElement )
		{
			try
			{
				// Same steps and path as FromXml: clear the list, accept a null element as empty,
				// and match source types without regard to case.
				Clear();
				if (null != paramsElement )
				{
					XmlNodeList actionParamList = paramsElement.SelectNodes(".//policyActionParameters/policyActionParameter");
					foreach(XmlElement actionParamElem in actionParamList)
					{
						PolicyActionParameter actionParam = new PolicyActionParameter();
						actionParam.Name=actionParamElem.GetAttribute("name");
						actionParam.SourceField=actionParamElem.GetAttribute("sourceField");

						string sSourceType = actionParamElem.GetAttribute("sourceType");
						if ( string.Compare(sSourceType, "DataSet", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.DataSet;
						else if ( string.Compare(sSourceType, "Environment", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.Environment;
						else if ( string.Compare(sSourceType, "ItemProperty", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.ItemProperty;
						else if ( string.Compare(sSourceType, "MessageXml", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.MessageXml;
						else if ( string.Compare(sSourceType, "Registry", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.Registry;
						else if ( string.Compare(sSourceType, "Global", true) == 0 )
							actionParam.SourceType = PolicyActionParameterType.Global;
						else
						{
							EventLog.ReportWarning(string.Format(ResourceMgr.GetString("wrnInvalidParamSrc"),
								sSourceType), "MessageHandlerParameterCollection.FromXml()");
						}

						Add(actionParam);
					}
				}

			}
			catch( Exception ex )
			{
				// Uses the same resource key as FromXml, so the message does not show whether the
				// failure came from a load or a restore.
				throw new BrireRenException( String.Format(ResourceMgr.GetString("errParamsFromXml"), ex.Message), ex );
			}
		}
		#endregion

    }
}
