/*
 * Represents a named SQL validation query stored in a "query" XML element, with its parameters and
 * command text. FromXml builds it from XML and OnToXml writes it back in the same shape. Execute
 * runs the command through a DatabaseContext, filling each parameter from Core.Settings via
 * ConvertParameter, and reports success only when the query returns no rows.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Configuration;

using System.Data;


namespace Brareza.NS.StandardItems
{
    class ValidationQuery
    {
        private string name;
        private string command;
        /// <summary>
        /// Created empty so FromXml can add to it directly; the Parameters property hands out this
        /// same list, so changes made by callers reach Execute and OnToXml.
        /// </summary>
        private List<ValidationParam> parameters = new List<ValidationParam>();

        public string Name
        {
            get { return this.name; }
        }

        public string Command
        {
            get { return this.command; }
        }

        public List<ValidationParam> Parameters
        {
            get { return this.parameters; }
        }

        public bool Execute() {
            using (DatabaseContext dBContext = DatabaseContext.GetContext())
            {
                IDbCommand cmd = dBContext.CreateCommand(command);

                // Add Parameters

                DbType paramType;
                object actualValue;
                foreach (ValidationParam param in parameters)
                {
                    // A parameter is added only when its name, setting key and type are all
                    // non-empty; any other is silently left out of the command.
                    if (param.Name.Length > 0 && param.CoreSettingName.Length > 0 && param.DbType.Length > 0)
                    {
                        // Parsing ignores case, so "int32" yields DbType.Int32; a string naming no
                        // DbType member makes Enum.Parse throw.
                        paramType = (DbType)Enum.Parse(typeof(DbType), param.DbType, true);
                        actualValue = ConvertParameter(param.CoreSettingName, paramType);
                        dBContext.AddParameter(cmd, param.Name, paramType).Value = actualValue;
                    }
                }

                IDataReader reader = cmd.ExecuteReader();
                using (reader)
                {
                    // The first row read returns false at once, and the using blocks still dispose
                    // the reader and the context; reaching the end with no rows gives true.
                    while (reader.Read())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Converts the setting found under the key to suit the parameter type: a setting "42" with
        /// DbType.Int32 becomes the integer 42. Guid and every other type cast the setting to
        /// string first, so a non-string setting throws InvalidCastException there.
        /// </summary>
        private static object ConvertParameter(string value, DbType dbType)
        {
            object result = Core.Settings[value];
            switch (dbType)
            {
                case DbType.Int32:
                    result = Convert.ToInt32(result);
                    break;
                case DbType.Int16:
                    result = Convert.ToInt16(result);
                    break;
                case DbType.Int64:
                    result = Convert.ToInt64(result);
                    break;
                case DbType.Guid:
                    result = new Guid((string)result);
                    break;
                default:
                    result = (string)result;
                    break;
            }
            return result;
        }

        internal void OnToXml(XmlWriter xmlWriter) {
            xmlWriter.WriteStartElement("query");
            xmlWriter.WriteAttributeString("name", name);
            
            // The "parameters" wrapper is written only when there is at least one parameter;
            // FromXml accepts its absence.
            if (parameters.Count > 0)
            {
                xmlWriter.WriteStartElement("parameters");
                foreach (ValidationParam param in parameters)
                {
                    param.OnToXml(xmlWriter);
                }

                xmlWriter.WriteEndElement();
            }
  
            xmlWriter.WriteStartElement("command");
            // Writing the command as CDATA means characters such as < need no escaping; FromXml
            // reads it back through InnerText.
            xmlWriter.WriteCData(command);
            xmlWriter.WriteEndElement();
            
            xmlWriter.WriteEndElement();
        }

        internal static ValidationQuery FromXml(XmlNode node) {
            ValidationQuery newQuery = new ValidationQuery();

            XmlNode attributeNode = node.Attributes.GetNamedItem("name");
            if (attributeNode != null)
                newQuery.name = attributeNode.Value;
            else
                newQuery.name = string.Empty;


            foreach (XmlNode paramNode in node.SelectNodes("parameters/parameter"))
            {
                newQuery.parameters.Add(ValidationParam.FromXml(paramNode));
            }

            XmlNode commandNode = node.SelectSingleNode("command");
            if (commandNode != null)
                newQuery.command = commandNode.InnerText;
            else
                newQuery.command = string.Empty;

            return newQuery;
        }
    }
}
