/*
 * Handles an XML HTTP callback that adds computer GUIDs to, or removes them from, the selection of
 * a grid data provider kept in session state. The query string gives the operation and a session
 * GUID, and the GUID forms the session key. The request body must be an items element whose child
 * nodes each carry a GUID in a value attribute. IRequiresSessionState gives the handler access to
 * the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Xml;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Common.XmlHttp;

namespace Brareza.TaskManagement.UI.ParamControls
{
    [Guid("4b8f8d46-eb46-40b1-b788-a8db93aef4a6")]
    public class ComputerPickerControlCallbackHandler : BaseTextXmlHttpCallback, System.Web.SessionState.IRequiresSessionState
    {
        #region Properties

        protected virtual string Operation
        {
            get { return Request.QueryString["Operation"]; }
        }

        protected virtual Guid SessionGuid
        {
            // Throws if the SessionGuid parameter is missing or is not a GUID.
            get { return new Guid(Request.QueryString["SessionGuid"]); }
        }

        protected virtual string SessionDataProviderName
        {
            get { return string.Format("{0}.ComputerPickerDataProvider", SessionGuid); }
        }

        protected virtual ComputerPickerControlGridDataProvider SessionDataProvider
        {
            // The page that shows the picker must have stored a provider under this key. A missing
            // value or one of another type gives null, and WriteResponse then fails when it
            // dereferences it.
            get { return System.Web.HttpContext.Current.Session[SessionDataProviderName] as ComputerPickerControlGridDataProvider; }
        }

        #endregion

        protected virtual List<Guid> ReadItemListFromBody()
        {
            var result = new List<Guid>();
            int itemsProcessed = 0;
            try
            {
                using (StreamReader sr = new StreamReader(Request.InputStream, Encoding.UTF8))
                {
                    XmlTextReader xr = new XmlTextReader(sr);
                    // Prohibiting DTDs makes any body that carries a DTD fail to parse.
                    xr.DtdProcessing = DtdProcessing.Prohibit;

                    XmlTextReaderHelper.MoveToExpectedNode(xr, "items");
                    XmlNodeSetReader xsr = new XmlNodeSetReader(xr);

                    while (xsr.Next())
                    {
                        // Every child node needs a GUID value attribute. A missing or malformed
                        // one throws, and the catch below logs how many GUIDs had been read and
                        // rethrows.
                        result.Add(new Guid(xr.GetAttribute("value")));
                        ++itemsProcessed;
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException(string.Format("ComputerPickerControl.ReadItemListFromBody(), Guids processed = {0}", itemsProcessed), ex);
                throw;
            }

            return result;
        }

        #region BaseTextXmlHttpCallback

        protected override void WriteResponse(StringWriter sw)
        {
            // The body is read before the operation is checked, so a bad body fails whether the
            // operation is add or remove.
            List<Guid> items = ReadItemListFromBody();

            // The comparison is case-sensitive. Any other operation value, including a missing
            // one, removes the items. Nothing is written to the response.
            if (0 == string.Compare(Operation, "Add"))
            {
                SessionDataProvider.AddSelectedItems(items);
            }
            else
            {
                SessionDataProvider.RemoveSelectedItems(items);
            }
        }

        #endregion
    }
}
