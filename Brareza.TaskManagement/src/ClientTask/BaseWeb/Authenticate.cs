/*
 * Reusable XML HTTP handler whose response body is always empty, so its effect on a request comes
 * from the base handler.
 */
using System.Web;
using System.Xml;
using Brareza.NS;
using Brareza.NS.Security;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
    public class Authenticate : BaseNsXmlHttpHandler
    {
        public override bool IsReusable
        {
            get { return true; }
        }

        protected override void WriteResponse(XmlTextWriter wr)
        {
        }
    }
}
