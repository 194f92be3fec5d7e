/*
 * Calls two operations of a remote selector tree web service over SOAP. Each method packs its
 * arguments into an object array, sends them through the base class's Invoke and casts the first
 * returned element to a string. The endpoint is set once in the constructor and can be reassigned
 * through Url before any call.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Brareza.NS.UI.Controls {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SelectorTreeWebServiceSoap", Namespace="http://www.brareza.com/XmlWebServices")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(object[]))]
    public class SelectorTreeWebServiceProxy : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public SelectorTreeWebServiceProxy() {
            // Default endpoint, used by every Invoke unless a caller replaces Url first.
            this.Url = "http://localhost/Brareza/NS/Services/SelectorTreeWebService.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.brareza.com/XmlWebServices/GetSelectorTreeXml", RequestNamespace="http://www.brareza.com/XmlWebServices", ResponseNamespace="http://www.brareza.com/XmlWebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetSelectorTreeXml(
				string includeAllQuery, 
				string rootSql, 
				string excludeQuery, 
				string permissions, 
				bool hideEmptyFolders, 
				bool alwaysHideEmptyFolders) {
            // Invoke maps this array to the method's parameters by position, so the element order
            // must match the declared parameter list.
            object[] results = this.Invoke("GetSelectorTreeXml", new object[] {
                        includeAllQuery,
                        rootSql,
                        excludeQuery,
                        permissions,
                        hideEmptyFolders,
                        alwaysHideEmptyFolders});
            // The operation's single return value is the first element.
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.brareza.com/XmlWebServices/GetLocalisedItemNames", RequestNamespace="http://www.brareza.com/XmlWebServices", ResponseNamespace="http://www.brareza.com/XmlWebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetLocalisedItemNames(string itemGuidsString)
        {
            // Follows the same pattern with one string argument and one string result.
            object[] results = this.Invoke("GetLocalisedItemNames", new object[] {
                        itemGuidsString});
            return ((string)(results[0]));
        }
    }
}
