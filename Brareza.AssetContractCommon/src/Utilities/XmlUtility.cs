using System.Xml;
using System.Threading;

namespace Brareza.AssetContractCommon.Utilities {
	public class XmlUtility
	{
        //  A shared XmlDocument
        //
        //  Note:
        //      Since creating a XmlDocument is expensive,
        //      we use a shared XmlDocument and enable the
        //      shared XmlDocument to be multi-thread safe
        //      by using the .NET Monitor class.
        //
        private static XmlDocument m_sharedXmlDoc;
        
        /// <summary>
        /// This null check runs outside the lock, so two threads calling at the same moment may
        /// each create a document; only the first one stored is used.
        /// </summary>
        private static void InitSharedXmlDoc()
        {
            if (m_sharedXmlDoc == null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<root></root>");   //  A shared element created to reside in the shared XmlDocument
                Interlocked.CompareExchange(ref m_sharedXmlDoc, doc, null);
            }
        }

        public static string XmlEncode(string text)
        {
            InitSharedXmlDoc();
            string xmlStr;
            
            // All callers share one element, so setting the text and reading the XML back must
            // happen under one lock.
            lock (m_sharedXmlDoc)
            {
                // Setting InnerText escapes markup characters, for example "a<b" is read back as
                // "a&lt;b".
                m_sharedXmlDoc.DocumentElement.InnerText = text;
                xmlStr = m_sharedXmlDoc.DocumentElement.InnerXml;
            }
            return xmlStr;
            
        }

        public static string XmlDecode(string text)
        {
            InitSharedXmlDoc();
            string xmlStr;
            
            lock (m_sharedXmlDoc) 
            {
                // The text is parsed as XML content, so malformed input throws XmlException.
                m_sharedXmlDoc.DocumentElement.InnerXml = text;
                xmlStr = m_sharedXmlDoc.DocumentElement.InnerText;
            }
            return xmlStr;
        }

    }
}
