using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.DataSource;
using Brareza.NS.ItemManagement;

namespace Brareza.AssetContractCommon.Reports
{
    /// <summary>
    /// This validator requires a list of values which this parameter's value should not be.
    /// When the value of this parameter is one of this list
    /// of not allowed values the parameter is considered to be invalid.
    /// </summary>
    [Guid("E36FD4CB-2B35-4DA4-9CC5-FB1CF835C4BC")]
    public class DisallowedValuesValidator : ParameterValueValidator
    {
        protected IDataSource m_dataSource;
        protected IDataSourceManagementItem m_dataManager;

        /// <summary>
        /// List of Values not allowed for this parameter.
        /// </summary>
        protected List<string> m_disallowedValues = new List<string>();

        /// <summary>
        /// List of static values specified in the xml.
        /// </summary>
        protected List<string> m_StaticListValues = new List<string>();

        protected bool m_IsNullAllowed = true;

        protected Guid m_DatasourceGuid = Guid.Empty;

        protected string m_DatasourceAlias = "";

        protected string m_DSValueField = "";

        protected bool m_PopulateChecked = false;

        /// <summary>
        /// The list is built at most once per instance; the flag is set once the list is built and
        /// sorted, so a failed run is tried again on the next check.
        /// </summary>
        protected void EnsureListPopulated()
        {
            //Only do this once
            if (m_PopulateChecked)
                return;

            if (m_DatasourceGuid != Guid.Empty)
            {
                if (m_dataSource.CanRun)
                {
                    bool success = false;
                    try
                    {
                        m_dataSource.Run();
                        success = true;
                    }
                    catch (Exception)
                    {
                        // The original exception is dropped and only the data source name is
                        // reported.
                        throw new BrireRenUnableToPopulateException("Unable to execute datasource used by validator.: DS:" + m_dataSource);
                    }
                    if (success)
                    {
                        using (DataSet ds = m_dataSource.Results)
                        {
                            string valueField = m_DSValueField;

                            //if Not Specified look for a single col in the datasource
                            if (valueField.Length == 0 && ds.Tables.Count >= 1 && ds.Tables[0].Columns.Count == 1)
                                valueField = ds.Tables[0].Columns[0].ColumnName;


                            //Ensure something was specified
                            if (valueField.Length == 0)
                                throw new ParameterException("No Value Field specified for parameter with multi column datasource In Validator DS:" + m_dataSource);

                            //Find column
                            int ord = ds.Tables[0].Columns.IndexOf(valueField);

                            if (ord == -1)
                                throw new ParameterException("Datasource specified for validator does not contain specified col:" + valueField + " DS:" + m_dataSource);

                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                // Every value is stored as text, so matching in IsValid is by
                                // string form.
                                m_disallowedValues.Add(row[ord].ToString());
                            }
                        }
                    }
                }
                else
                {
                    throw new BrireRenUnableToPopulateException("Unable to execute datasource used by validator. DS:" + m_dataSource);
                }
            }
            // The sort must happen after all values are added, because IsValid uses a binary
            // search that needs a sorted list.
            m_disallowedValues.Sort();
            m_PopulateChecked = true;
        }

        /// <summary>
        /// Gets a value indicating whether or not the value is valid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                EnsureListPopulated();

                // A null value is valid or invalid according to isNullAllowed, which defaults to
                // true.
                if (Value == null)
                    return m_IsNullAllowed;

                string value = Value.ToString();

                //Use a quick search to see if this value is not in the list of disallowed values.
                return m_disallowedValues.BinarySearch(value) < 0;

            }
        }

        protected override void OnFromXml(System.Xml.XmlNode validatorNode)
        {
            base.OnFromXml(validatorNode);

            System.Xml.XmlNode node = validatorNode.SelectSingleNode("isNullAllowed");

            if (node != null)
                m_IsNullAllowed = bool.Parse(node.InnerText);

            // Parse the disallowed values.
            System.Xml.XmlNode values = validatorNode.SelectSingleNode("values");
            if (values != null)
            {
                // Clear the current values for reuse.
                m_disallowedValues.Clear();
                m_StaticListValues.Clear();

                System.Xml.XmlNodeList nodes = values.SelectNodes("value");
                foreach (System.Xml.XmlNode n in nodes)
                {
                    m_disallowedValues.Add(n.InnerText);
                    // Static values are kept in a separate list so that ToXml writes only them and
                    // not rows loaded from the data source.
                    m_StaticListValues.Add(n.InnerText);
                }

                System.Xml.XmlNode sourceNode = values.SelectSingleNode("dataSource");
                if (sourceNode != null)
                {
                    if (sourceNode.Attributes["guid"] != null)
                    {
                        //If we have an alias then we cannot process this node
                        if (sourceNode.Attributes["alias"] != null)
                            throw new InvalidXmlException("datasource node has both a guid and an alias defined");

                        m_DatasourceGuid = new Guid(sourceNode.Attributes["guid"].Value);

                        //Load the datasource
                        if (m_DatasourceGuid != Guid.Empty)
                        {
                            m_dataManager = (IDataSourceManagementItem)Item.GetItem(m_DatasourceGuid);
                            if (m_dataManager == null)
                                throw new InvalidXmlException(string.Format("Invalid datasource item {0} could not be loaded.", m_DatasourceGuid.ToString()));

                            m_dataSource = m_dataManager.DataSource;
                        }
                    }
                    if (sourceNode.Attributes["alias"] != null)
                    {
                        m_DatasourceAlias = sourceNode.Attributes["alias"].Value;

                        //Load the datasource
                        if (m_DatasourceAlias.Length > 0)
                        {
                            m_dataManager = (IDataSourceManagementItem)Item.GetItem(m_DatasourceAlias);
                            if (m_dataManager == null)
                                throw new InvalidXmlException(string.Format("Invalid datasource item {0} could not be loaded.", m_DatasourceAlias));

                            // The guid is copied from the alias-loaded item so that the non-empty
                            // guid check still triggers population.
                            m_DatasourceGuid = m_dataManager.Guid;
                            m_dataSource = m_dataManager.DataSource;

                        }
                    }

                    if (sourceNode.Attributes["valueField"] != null)
                        m_DSValueField = sourceNode.Attributes["valueField"].Value;

                }
            }
        }

        protected override void OnToXml(System.Xml.XmlTextWriter writer)
        {
            base.OnToXml(writer);
            writer.WriteElementString("isNullAllowed", m_IsNullAllowed.ToString());

            writer.WriteStartElement("values");

            //Write static values
            if (m_StaticListValues.Count > 0)
            {
                foreach (string value in m_StaticListValues)
                {
                    writer.WriteStartElement("value");
                    writer.WriteCData(value);
                    writer.WriteEndElement();
                }
            }

            //Write datasource
            if (m_DatasourceGuid != Guid.Empty)
            {
                writer.WriteStartElement("dataSource");

                // When an alias is known it is written instead of the guid, so a reload resolves
                // by alias again.
                if (m_DatasourceAlias.Length > 0)
                {
                    writer.WriteAttributeString("alias", m_DatasourceAlias);

                }
                else
                {
                    writer.WriteAttributeString("guid", m_DatasourceGuid.ToString());
                }

                if (m_DSValueField.Length != 0)
                    writer.WriteAttributeString("valueField", m_DSValueField);

                writer.WriteEndElement();

            }

            writer.WriteEndElement(); // end the values element
        }
    }
}
