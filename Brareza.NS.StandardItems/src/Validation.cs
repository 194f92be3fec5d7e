/*
 * Holds one validation, made of its check queries and a single repair query, and reads and writes
 * it as XML. FromXml reads "checkQueries/query" and "repairQuery/query". OnToXml writes the same
 * element names, so saved output can be loaded back.
 */
using System.Collections.Generic;
using System.Xml;

namespace Brareza.NS.StandardItems
{
  class Validation
  {
    private List<ValidationQuery> checkQueries = new List<ValidationQuery>();
    private ValidationQuery repairQuery;

    internal static Validation FromXml(XmlNode xmlNode)
    {
      Validation validation = new Validation();
      foreach (XmlNode checkQueryNode in xmlNode.SelectNodes("checkQueries/query"))
      {
        validation.checkQueries.Add(ValidationQuery.FromXml(checkQueryNode));
      }

      // SelectSingleNode takes only the first matching node, so any further repair queries are
      // ignored.
      XmlNode repairNode = xmlNode.SelectSingleNode("repairQuery/query");

      validation.repairQuery = ValidationQuery.FromXml(repairNode);
      return validation;
    }

    public List<ValidationQuery> CheckQueries
    {
      get
      {
        return this.checkQueries;
      }
    }

    public ValidationQuery RepairQuery
    {
      get
      {
        return this.repairQuery;
      }
    }

    public void OnToXml(XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("validation");
      xmlWriter.WriteStartElement("checkQueries");
      foreach (ValidationQuery query in checkQueries)
      {
        query.OnToXml(xmlWriter);
      }
      xmlWriter.WriteEndElement();

      xmlWriter.WriteStartElement("repairQuery");
      // The repair query is written without a null check, so a validation without one cannot be
      // saved here.
      repairQuery.OnToXml(xmlWriter);
      xmlWriter.WriteEndElement();

      xmlWriter.WriteEndElement();
    }

  }
}
