/*
 * Queries a remote SOAP web service over HTTP for a task, named by a string identifier, returning
 * its error message, its percent complete or its state. Each of the three operations comes as a
 * blocking call and as a Begin/End pair. Every call passes the operation name and the single
 * taskId argument to the invoke methods inherited from SoapHttpClientProtocol, then casts the
 * first element of the returned array. The only state is the inherited connection settings,
 * chiefly Url, which the constructor fills and callers may replace before any call.
 */
namespace Brareza.NS.ItemTaskManagement {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ItemTaskManagerWebServiceSoap", Namespace="http://www.vendor.example/XmlWebServices")]
    public class ItemTaskManagerWebServiceProxy : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The default Url points at the local host, so callers reaching another server must set
        /// Url after construction and before the first request.
        /// </summary>
        public ItemTaskManagerWebServiceProxy() {
            this.Url = "http://localhost/Brareza/NS/Services/ItemTaskManagerWebService.asmx";
        }
        
        /// <summary>
        /// Document/literal wrapped: the request body is one element named after the operation, in
        /// the request namespace, holding taskId, and the SOAPAction header is the first attribute
        /// argument.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/XmlWebServices/GetTaskErrorMessage", RequestNamespace="http://www.vendor.example/XmlWebServices", ResponseNamespace="http://www.vendor.example/XmlWebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetTaskErrorMessage(string taskId) {
            // Invoke blocks until the response arrives, and its array holds the return value at
            // index zero.
            object[] results = this.Invoke("GetTaskErrorMessage", new object[] {
                        taskId});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The returned IAsyncResult must later be handed to the matching End method, which is
        /// where the result or any fault surfaces.
        /// </summary>
        public System.IAsyncResult BeginGetTaskErrorMessage(string taskId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetTaskErrorMessage", new object[] {
                        taskId}, callback, asyncState);
        }
        
        public string EndGetTaskErrorMessage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/XmlWebServices/GetTaskPercentComplete", RequestNamespace="http://www.vendor.example/XmlWebServices", ResponseNamespace="http://www.vendor.example/XmlWebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetTaskPercentComplete(string taskId) {
            object[] results = this.Invoke("GetTaskPercentComplete", new object[] {
                        taskId});
            // The result is unboxed straight to int, so a return value of any other type makes
            // this cast throw.
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BeginGetTaskPercentComplete(string taskId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetTaskPercentComplete", new object[] {
                        taskId}, callback, asyncState);
        }
        
        /// <summary>
        /// Ends a call begun by BeginGetTaskPercentComplete and waits if it has not yet finished.
        /// </summary>
        public int EndGetTaskPercentComplete(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/XmlWebServices/GetItemTaskState", RequestNamespace="http://www.vendor.example/XmlWebServices", ResponseNamespace="http://www.vendor.example/XmlWebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetItemTaskState(string taskId) {
            object[] results = this.Invoke("GetItemTaskState", new object[] {
                        taskId});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetItemTaskState(string taskId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetItemTaskState", new object[] {
                        taskId}, callback, asyncState);
        }
        
        /// <summary>
        /// Pass only an IAsyncResult returned by BeginGetItemTaskState, since the result is read as
        /// a string.
        /// </summary>
        public string EndGetItemTaskState(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
