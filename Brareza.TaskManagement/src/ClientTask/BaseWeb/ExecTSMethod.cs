/*
 * Dispatches a command sent as an XML document in the request body to one of this handler's
 * non-public methods marked RemoteTsMethod, and returns that method's XML output encrypted and
 * Base64-encoded. WriteResponse reads the <command name="..."> element, moves the reader to
 * <parameters> and asks ResolveMethod for a delegate. ResolveMethod caches the delegates that
 * ResolveMethodByName finds through reflection. Each command method then reads its own arguments
 * forward from that reader position, calls the matching NsConnection operation and writes any
 * result to the writer it was given. Commands that only perform an action write nothing, which
 * leaves the response body empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Brareza.Common.Collections;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;
using Brareza.Profiling.CodeProfiling;
using System.Data;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common.ClientTask.Data;
using Brareza.TaskManagement.Common.Data;
using Brareza.NS.AgentManagement;
using Brareza.TaskManagement.Common.Configuration;
using System.ServiceModel;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
    /// <summary>
    /// Sealed, so GetType() in ResolveMethodByName always returns this class.
    /// </summary>
    [Guid("87D84CB5-6E2E-4d6b-B9C0-894AB7D99D1F")]
    sealed internal class ExecTSMethod : BaseRemoteTsXmlHttpHandler
    {
        /// <summary>
        /// Returning true lets ASP.NET reuse one instance for many requests, so the delegate cache
        /// below is shared between them and is guarded by a lock.
        /// </summary>
        public override bool IsReusable
        {
            get { return true; }
        }

        /// <summary>
        /// Maps a command name to a delegate bound to this instance, with an initial capacity of
        /// 15. ResolveMethod fills it lazily and reads or writes it only while holding a lock on
        /// the dictionary itself.
        /// </summary>
        readonly NullableDictionary<string, ExecuteMethodDelegate> _resolvedMethods = new NullableDictionary<string, ExecuteMethodDelegate>(15);
        /// <summary>
        /// Signature every command method must have: it reads its arguments from the reader
        /// positioned at &lt;parameters&gt; and writes its result, if any, to the writer.
        /// </summary>
        delegate void ExecuteMethodDelegate(XmlTextReader re, XmlTextWriter wr);

        /// <summary>
        /// Handles one request: parse the command envelope, run the command, then encrypt its
        /// output for the calling task server.
        /// </summary>
        protected override void WriteResponse(XmlTextWriter xmlWriter)
        {
            // Read once up front because the same guid is attached to the profiler and later used
            // to encrypt the output.
            var serverGuid = ClientTaskServerGuid;
            // Profiling is optional, and each Attach call is skipped when there is no enclosing
            // profiler.
            var profiler = CodeProfiler.GetEnclosing();
            if (profiler != null)
                CodeProfiler.Attach(profiler, "serverGuid", serverGuid);
            // The request bytes are wrapped in a non-writable stream and decoded by a StreamReader
            // with UTF-8 as its encoding.
            using (var inputStream = new MemoryStream(ReadRequestBytes(), false))
            using (var reader = new StreamReader(inputStream, Encoding.UTF8))
            {
                if (profiler != null)
                    CodeProfiler.Attach(profiler, "input", inputStream.Length);
                using (var xre = new XmlTextReader(reader))
                {
                    // A null resolver stops the reader from fetching external DTDs or entities
                    // referenced in the request.
                    xre.XmlResolver = null;
                    // The body must start with <command name="..."><parameters>, and each command
                    // method continues reading from inside <parameters>.
                    XmlTextReaderHelper.MoveToExpectedNode(xre, "command");
                    var methodName = xre.GetAttribute("name");
                    if (profiler != null)
                        CodeProfiler.Attach(profiler, "name", methodName);
                    // A missing or empty name attribute ends the request with an exception before
                    // any lookup.
                    if (String.IsNullOrEmpty(methodName))
                        throw new Exception("Method name is empty");
                    XmlTextReaderHelper.MoveToExpectedNode(xre, "parameters");
                    // An unknown or unmarked name throws here, so no command runs for it.
                    var action = ResolveMethod(methodName);
                    // The command writes into a separate writer whose text is collected as a
                    // string, because the whole output must be encrypted before it reaches the
                    // response.
                    var output = StringBuilderCache.ToXml(wr =>
                        action.Invoke(xre, wr)
                        );
                    // Action-only commands such as AddClientActiveJob write nothing. When the
                    // collected string is null or empty, nothing is written and the raw flag stays
                    // off.
                    if (String.IsNullOrEmpty(output))
                        return;
                    // The UTF-8 bytes of the output go to EncryptPolicyContent together with the
                    // server guid. The resulting bytes are written as raw Base64 text, so the
                    // writer does not escape them.
                    var encryptedOutput = AgentDataProtection.EncryptPolicyContent(serverGuid, Encoding.UTF8.GetBytes(output), false);
                    xmlWriter.WriteRaw(Convert.ToBase64String(encryptedOutput));
                    CustomAttributes["raw"].Enabled = true;
                }
            }
        }

        /// <summary>
        /// Returns the cached delegate for the name, or resolves and caches it. For example, the
        /// first "ShutdownTaskServer" request reflects on the type and stores the delegate, and
        /// later requests take it from the cache.
        /// </summary>
        ExecuteMethodDelegate ResolveMethod(string methodName)
        {
            // Lookup and insert run under one lock, so concurrent first requests for the same name
            // cannot interleave on the shared dictionary.
            lock (_resolvedMethods)
            {
                ExecuteMethodDelegate result;
                // A cached null entry is treated as missing and resolved again.
                if (_resolvedMethods.TryGetValue(methodName, out result) && result != null)
                    return result;
                // If resolution throws, nothing is stored, so an invalid name is looked up again
                // on every request.
                result = ResolveMethodByName(methodName);
                _resolvedMethods[methodName] = result;
                return result;
            }
        }

        /// <summary>
        /// Finds a non-public instance method whose name matches exactly, case-sensitively, and
        /// that carries RemoteTsMethod; for example, "loadtaskinstance" is not found. Methods
        /// without the attribute cannot be invoked even though they exist. Overloads sharing one
        /// name would make GetMethod throw AmbiguousMatchException.
        /// </summary>
        ExecuteMethodDelegate ResolveMethodByName(string methodName)
        {
            var type = GetType();
            MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (method == null || !method.IsDefined(typeof(RemoteTsMethod), false))
            {
                throw new Exception("There is no method: " + methodName);
            }
            // CreateDelegate throws if the method's parameters or return type differ from
            // ExecuteMethodDelegate.
            return (ExecuteMethodDelegate)Delegate.CreateDelegate(typeof(ExecuteMethodDelegate), this, method);
        }

        /// <summary>
        /// Used by GetSqlTokenParams so that a nested serialised fragment carries no XML
        /// declaration before it is inserted with WriteRaw.
        /// </summary>
        static readonly XmlWriterSettings OmitDeclarationSettings = new XmlWriterSettings { OmitXmlDeclaration = true };

        /// <summary>
        /// Reads a required guid attribute from the current element. A missing or empty value
        /// throws XmlException naming the attribute, and text that is not a guid throws from the
        /// Guid constructor.
        /// </summary>
        static Guid GetAttribute(XmlReader xmlReader, string attrName)
        {
            var guidStr = xmlReader.GetAttribute(attrName);
            if (String.IsNullOrEmpty(guidStr))
                throw new XmlException(String.Format("Unable to find attribute: '{0}'", attrName));
            return new Guid(guidStr);
        }

        /// <summary>
        /// Expects &lt;taskInstanceGuid&gt; with the guid as its content, and writes the returned
        /// task instance table as DataSet XML.
        /// </summary>
        [RemoteTsMethod]
        void LoadTaskInstance(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            // get task instance details
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "taskInstanceGuid");
            var taskInstanceGuid = new Guid(xmlReader.ReadInnerXml());

            var ds = NsConnection.LoadTaskInstance(taskInstanceGuid);
            // An unnamed table is given the name "Table", so its rows are written under a fixed
            // element name.
            if (String.IsNullOrEmpty(ds.TableName))
                ds.TableName = "Table";

            // The table is wrapped in a new DataSet with invariant locale, and the DataSet's
            // WriteXml produces the output.
            var result = new DataSet { Locale = CultureInfo.InvariantCulture };
            result.Tables.Add(ds);
            result.WriteXml(xmlWriter);
        }

        /// <summary>
        /// Returns the output properties of the instance named in &lt;taskInstanceGuid&gt;,
        /// serialised under &lt;outputParams&gt;.
        /// </summary>
        [RemoteTsMethod]
        void SelectTaskOutputProperties(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            // get task instance guid and parameters details
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "taskInstanceGuid");
            var taskInstanceGuid = new Guid(xmlReader.ReadInnerXml());

            var serialParams = NsConnection.SelectTaskOutputProperties(taskInstanceGuid);
            serialParams.ToXmlWriter(xmlWriter, "outputParams");
        }

        /// <summary>
        /// Same input shape as SelectTaskOutputProperties, but returns the input properties under
        /// &lt;inputParams&gt;.
        /// </summary>
        [RemoteTsMethod]
        void SelectTaskInputProperties(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            // get task instance guid and parameters details
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "taskInstanceGuid");
            var taskInstanceGuid = new Guid(xmlReader.ReadInnerXml());

            var serialParams = NsConnection.SelectTaskInputProperties(taskInstanceGuid);
            serialParams.ToXmlWriter(xmlWriter, "inputParams");
        }

        /// <summary>
        /// Reads a required &lt;clientTaskServerGuid&gt;, then an optional &lt;maxRequests&gt; and
        /// an optional &lt;allowedEps&gt;. The reader is forward-only, so the elements are taken in
        /// that order.
        /// </summary>
        [RemoteTsMethod]
        void GetClientTaskInstanceRequests(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "clientTaskServerGuid");
            var clientTaskServerGuid = new Guid(xmlReader.ReadInnerXml());

            // The cap defaults to 5000 when <maxRequests> is absent. A present value is parsed
            // with invariant culture and throws on non-numeric or out-of-range text.
            var maxRequests = 5000;
            if (XmlTextReaderHelper.MoveToExpectedNodeNE(xmlReader, "maxRequests"))
                maxRequests = Convert.ToInt32(xmlReader.ReadInnerXml(), CultureInfo.InvariantCulture);

            // Null means no <allowedEps> element was sent. An element holding an empty ArrayOfGuid
            // yields an empty list instead, which still selects the filtered overload.
            List<Guid> allowedEps = null;
            if (XmlTextReaderHelper.MoveToExpectedNodeNE(xmlReader, "allowedEps"))
            {
                XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "ArrayOfGuid");
                var serializer = new XmlSerializer(typeof(List<Guid>));
                allowedEps = (List<Guid>)serializer.Deserialize(xmlReader);
            }

            // With a list, the endpoint-filtered overload is called; without one, the unfiltered
            // overload is called.
            var dataTable = (allowedEps != null) ?
                NsConnection.GetClientTaskInstanceRequests(clientTaskServerGuid, maxRequests, allowedEps) :
                NsConnection.GetClientTaskInstanceRequests(clientTaskServerGuid, maxRequests);

            if (String.IsNullOrEmpty(dataTable.TableName))
                dataTable.TableName = "Table";

            var result = new DataSet { Locale = CultureInfo.InvariantCulture };
            result.Tables.Add(dataTable);
            result.WriteXml(xmlWriter);
        }

        /// <summary>
        /// Same request shape as GetClientTaskInstanceRequests minus the endpoint filter, calling
        /// the emergency variant. maxRequests again defaults to 5000.
        /// </summary>
        [RemoteTsMethod]
        void GetEmergencyClientTaskInstanceRequests(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "clientTaskServerGuid");
            var clientTaskServerGuid = new Guid(xmlReader.ReadInnerXml());

            var maxRequests = 5000;
            if (XmlTextReaderHelper.MoveToExpectedNodeNE(xmlReader, "maxRequests"))
                maxRequests = Convert.ToInt32(xmlReader.ReadInnerXml(), CultureInfo.InvariantCulture);

            var dataTable = NsConnection.GetEmergencyClientTaskInstanceRequests(clientTaskServerGuid, maxRequests);

            if (String.IsNullOrEmpty(dataTable.TableName))
                dataTable.TableName = "Table";
            var result = new DataSet { Locale = CultureInfo.InvariantCulture };

            result.Tables.Add(dataTable);
            result.WriteXml(xmlWriter);
        }

        /// <summary>
        /// Reads the resourceGuid, clientJobInstanceGuid and taskServerGuid attributes of
        /// &lt;jobParams&gt;. Any missing attribute throws before NsConnection is called, and no
        /// output is written.
        /// </summary>
        [RemoteTsMethod]
        void AddClientActiveJob(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "jobParams");

            var resGuid = GetAttribute(xmlReader, "resourceGuid");
            var clientJobInstanceGuid = GetAttribute(xmlReader, "clientJobInstanceGuid");
            var taskServerGuid = GetAttribute(xmlReader, "taskServerGuid");

            NsConnection.AddClientActiveJob(resGuid, clientJobInstanceGuid, taskServerGuid);
        }

        /// <summary>
        /// Mirrors AddClientActiveJob with the same three required attributes, calling the remove
        /// operation instead. Writes no output.
        /// </summary>
        [RemoteTsMethod]
        void RemoveClientActiveJob(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "jobParams");

            var resGuid = GetAttribute(xmlReader, "resourceGuid");
            var clientJobInstanceGuid = GetAttribute(xmlReader, "clientJobInstanceGuid");
            var taskServerGuid = GetAttribute(xmlReader, "taskServerGuid");

            NsConnection.RemoveClientActiveJob(resGuid, clientJobInstanceGuid, taskServerGuid);
        }

        /// <summary>
        /// Takes the task server guid from &lt;clientTaskServerGuid&gt; and writes nothing.
        /// </summary>
        [RemoteTsMethod]
        void RestartTaskServerRequests(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "clientTaskServerGuid");
            var clientTaskServerGuid = new Guid(xmlReader.ReadInnerXml());

            NsConnection.RestartTaskServerRequests(clientTaskServerGuid);
        }

        /// <summary>
        /// Reads the isActive and taskServerGuid attributes of &lt;registrationData&gt; and then
        /// the ArrayOfGuid that follows. The attributes are read first because moving on leaves the
        /// element.
        /// </summary>
        [RemoteTsMethod]
        void UpdateClientTaskRegistration(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "registrationData");
            // Convert.ToBoolean returns false for a missing attribute (null) and throws
            // FormatException for text other than "true" or "false" in any letter case.
            var isClientTaskServerActive = Convert.ToBoolean(xmlReader.GetAttribute("isActive"));
            var clientTaskServerGuid = GetAttribute(xmlReader, "taskServerGuid");

            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "ArrayOfGuid");
            var serializer = new XmlSerializer(typeof(List<Guid>));
            var regClientData = (List<Guid>)serializer.Deserialize(xmlReader);

            NsConnection.UpdateClientTaskRegistration(regClientData, isClientTaskServerActive, clientTaskServerGuid);
        }

        /// <summary>
        /// Advances one node from &lt;parameters&gt;, deserialises a guid list there, and answers
        /// with a dictionary from guid to name.
        /// </summary>
        [RemoteTsMethod]
        void GetClientNames(XmlTextReader xtr, XmlTextWriter xtw)
        {
            xtr.Read();
            var agents = DataSerializer<List<Guid>>.Deserialize(xtr);
            var clientNames = NsConnection.GetClientNames(agents);
            DataSerializer<Dictionary<Guid, string>>.Serialize(xtw, clientNames);
        }

        /// <summary>
        /// Same shape as SelectTaskInputProperties, but fetches the parameters through
        /// GetInstanceInputParameters.
        /// </summary>
        [RemoteTsMethod]
        void GetInstanceInputParameters(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            // get task instance guid and parameters details
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "taskInstanceGuid");
            var taskInstanceGuid = new Guid(xmlReader.ReadInnerXml());

            var serialParams = NsConnection.GetInstanceInputParameters(taskInstanceGuid);
            serialParams.ToXmlWriter(xmlWriter, "inputParams");
        }

        /// <summary>
        /// Reads the server guid from &lt;clientTaskServerGuid&gt;, passes it to
        /// NsConnection.ShutdownTaskServer and writes no output.
        /// </summary>
        [RemoteTsMethod]
        void ShutdownTaskServer(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "clientTaskServerGuid");
            var clientTaskServerGuid = new Guid(xmlReader.ReadInnerXml());

            NsConnection.ShutdownTaskServer(clientTaskServerGuid);
        }

        /// <summary>
        /// Takes no parameters and does not touch the reader.
        /// </summary>
        [RemoteTsMethod]
        void GetLatestClientTaskVersions(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            var dataTable = NsConnection.GetLatestClientTaskVersions();

            if (String.IsNullOrEmpty(dataTable.TableName))
                dataTable.TableName = "Table";

            var result = new DataSet { Locale = CultureInfo.InvariantCulture };
            result.Tables.Add(dataTable);
            result.WriteXml(xmlWriter);
        }

        /// <summary>
        /// Expects the node right after &lt;parameters&gt; to be a serialised guid list.
        /// </summary>
        [RemoteTsMethod]
        void DeleteTaskInstanceRequests(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            var serializer = XmlSerializerCache.Take(typeof(List<Guid>));

            // One Read moves from <parameters> to its next node. Anything other than an element
            // there, such as whitespace or text, is rejected with an XmlException naming the node
            // type and name.
            xmlReader.Read();
            if (xmlReader.NodeType != XmlNodeType.Element)
                throw new XmlException("Unexpected type of node '" + xmlReader.NodeType + "'.  Node name '" + xmlReader.LocalName + "'.");

            var activeRequests = (List<Guid>)serializer.Deserialize(xmlReader);
            NsConnection.DeleteTaskInstanceRequests(activeRequests);
        }

        /// <summary>
        /// Accepts a &lt;groups&gt; element of serialised guid lists and passes every non-null list
        /// on as one list of groups.
        /// </summary>
        [Obsolete("Will be removed in a future release. Please use method DeleteTaskInstanceRequests.")]
        [RemoteTsMethod]
        void DeleteTaskInstanceRequestsByGroups(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "groups");

            var activeSendRequestGroups = new List<List<Guid>>();
            var serializer = new XmlSerializer(typeof(List<Guid>));
            var hasNode = xmlReader.Read();
            // Deserialize consumes a whole element and leaves the reader on the following node, so
            // Read is called only for non-element nodes. Calling it after Deserialize would skip a
            // node. The loop ends when Read reports end of input.
            while (hasNode)
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    var requestGroup = (List<Guid>)serializer.Deserialize(xmlReader);
                    // A group that deserialises to null is dropped.
                    if (requestGroup != null)
                    {
                        activeSendRequestGroups.Add(requestGroup);
                    }
                }
                else
                    hasNode = xmlReader.Read();
            }
            NsConnection.DeleteTaskInstanceRequestsByGroups(activeSendRequestGroups);
        }

        /// <summary>
        /// Reads the token name and the task instance guid from &lt;token&gt;. The name is not
        /// checked and stays null when missing.
        /// </summary>
        [RemoteTsMethod]
        void GetSqlTokenParams(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "token");

            var sqlTokenName = xmlReader.GetAttribute("name");
            var taskInstanceGuid = GetAttribute(xmlReader, "taskInstanceGuid");

            var result = NsConnection.GetSqlTokenParams(sqlTokenName, taskInstanceGuid);

            // The list is serialised into its own string without an XML declaration and then
            // inserted raw, because a declaration inside the outer document would make it invalid.
            var output = StringBuilderCache.ToXml(OmitDeclarationSettings, wr =>
                {
                    var serializer = XmlSerializerCache.Take(typeof(List<string>));
                    serializer.Serialize(wr, result);
                }
                );
            xmlWriter.WriteRaw(output);
        }

        /// <summary>
        /// Reads &lt;token&gt; with its name and taskInstanceGuid attributes plus a tokenParams
        /// collection, and returns the value inside &lt;tokenValue&gt;.
        /// </summary>
        [RemoteTsMethod]
        void GetSqlTokenValue(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "token");

            var sqlTokenName = xmlReader.GetAttribute("name");
            var taskInstanceGuid = GetAttribute(xmlReader, "taskInstanceGuid");
            var tokenParams = new SerializedParameterCollection();
            tokenParams.FromXml(xmlReader, "tokenParams");

            var result = NsConnection.GetSqlTokenValue(sqlTokenName, taskInstanceGuid, tokenParams);

            xmlWriter.WriteStartElement("tokenValue");
            // CDATA keeps markup in the value unescaped; XmlTextWriter throws ArgumentException if
            // the text contains "]]>".
            xmlWriter.WriteCData(result);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Builds a StoredProcedureDefinition from &lt;storedProc&gt; and writes whatever
        /// NsConnection returns through its WriteXml.
        /// </summary>
        [RemoteTsMethod]
        void ExecuteStoredProcedure(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            var procDef = new StoredProcedureDefinition();
            procDef.FromXml(xmlReader, "storedProc");

            var resultData = NsConnection.ExecuteStoredProcedure(procDef);

            resultData.WriteXml(xmlWriter);
        }

        [RemoteTsMethod]
        void GetClientMerges(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            // Get the guid of the TaskServer
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "clientTaskServerGuid");
            var clientTaskServerGuid = new Guid(xmlReader.ReadInnerXml());

            // Stays DateTime.MinValue when <fromTime> is absent. A present value is a tick count:
            // 0 also gives MinValue, and ticks outside the DateTime range throw.
            var fromTime = DateTime.MinValue;

            if (XmlTextReaderHelper.MoveToExpectedNodeNE(xmlReader, "fromTime"))
            {
                var ticks = Convert.ToInt64(xmlReader.ReadInnerXml(), CultureInfo.InvariantCulture);
                fromTime = new DateTime(ticks);
            }

            var mergeDataSet = NsConnection.GetClientMerges(clientTaskServerGuid, fromTime);
            mergeDataSet.WriteXml(xmlWriter);
        }

        [RemoteTsMethod]
        void GetClientTaskRequests(XmlTextReader xmlReader, XmlTextWriter xmlWriter)
        {
            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "clientTaskServerGuid");
            var clientTaskServerGuid = new Guid(xmlReader.ReadInnerXml());

            XmlTextReaderHelper.MoveToExpectedNode(xmlReader, "requestXml");
            // The content of <requestXml> is taken as markup text by ReadInnerXml and passed on as
            // a string without being parsed here.
            var requestXml = xmlReader.ReadInnerXml();

            var dataSet = NsConnection.GetClientTaskRequests(clientTaskServerGuid, requestXml);
            dataSet.WriteXml(xmlWriter);
        }
    }
}
