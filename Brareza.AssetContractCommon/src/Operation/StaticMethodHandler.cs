using System;
using System.Collections.Generic;
using System.Reflection;

using Brareza.DotNetLib.Collections;
using System.Resources;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common;
using System.Xml;
using Brareza.NS;

namespace Brareza.AssetContractCommon.Operation
{
    public class StaticMethodHandler : IOperationHandler
    {

        private string m_assembly;
        private string m_handlerTypeName;
        private string m_handlerFunctionName;
        private XmlNode m_handlerXML;

        #region properties
        public string HandlerAssembly
        {
            get { return m_assembly; }
            set { m_assembly = value; }
        }
        public string HandlerTypeName
        {
            get { return m_handlerTypeName; }
            set { m_handlerTypeName = value; }
        }
        public string FunctionName
        {
            get { return m_handlerFunctionName; }
            set { m_handlerFunctionName = value; }
        }

        public ExecutionResult Execute(ParameterValueCollection inputParams, ParameterValueCollection outputParams)
        {
            //Output of this operation, used a return value
            Boolean OperationResult = true;
            int returnCode = 0;
            
            ParseHandlerXML();

            //create instance of assembly method present in
            Assembly a = Assembly.Load(this.HandlerAssembly);

            Object o = ClassActivator.CreateInstance(a.FullName, this.HandlerTypeName);

            //loop through methods, search
            Type t = o.GetType();
            // The lookup is by name only, so an overloaded method name is ambiguous, and a missing
            // one leaves mi null.
            MethodInfo mi = t.GetMethod(FunctionName);

            //get collection of parameters
            ParameterInfo[] paramInfo = mi.GetParameters();
            Object[] paramValues = new Object[paramInfo.Length];

            // keeps track of parameter objects that are outSignature and accessCode requirements that need to be filled up
            Dictionary<string, int> outParams = new Dictionary<string, int>();
            int objCounter = 0;
            ParameterModifier modifiers = new ParameterModifier(paramInfo.Length);

            //parameter name should be the same in inParam.name
            //loop through parameter
            foreach (ParameterInfo param in paramInfo)
            {
                Object value = null;
                // Arguments are matched to input values by parameter name; a missing name passes
                // null.
                inputParams.TryGetValue(param.Name, out value);

                paramValues[objCounter] = value;

                // check if it's outSig or accessCode 
                if (param.IsOut)
                    outParams.Add(param.Name, objCounter);

                objCounter++;
            }

            ParameterModifier[] modifierArgs = { modifiers };

            // Only public static methods bind; the instance is passed but ignored for a static
            // call.
            Object retVal = t.InvokeMember(FunctionName, BindingFlags.Public | BindingFlags.Static |
                                                BindingFlags.InvokeMethod,
                                                null, o, // no binder
                                                paramValues, modifierArgs,
                                                null, null);

            // checks the list of outSig and accessCode parameters, add their values to the outputParams
            foreach (string param in outParams.Keys)
                outputParams.Add(param, paramValues[outParams[param]]);

            // Only a boolean false return marks failure with code -1; void or any other return
            // counts as success.
            if (retVal is bool && (bool)retVal == false)
            {
                returnCode = -1;
                OperationResult = false;
            }

            return ExecutionResult.Completed(returnCode, OperationResult, outputParams);
        }
        
        protected void ParseHandlerXML()
        {
            //assembly=outsig.assembly & method outsig.subroutine
            HandlerAssembly = this.HandlerXML.Attributes["assembly"].Value;
            FunctionName = this.HandlerXML.Attributes["functionName"].Value;
            HandlerTypeName = this.HandlerXML.Attributes["typeName"].Value;
        }

        public XmlNode HandlerXML
        {
            get { return m_handlerXML; }
            set { m_handlerXML = value; }
        }
        #endregion
    }
}
