/*
 * Runs a security check by calling a method named in configuration XML. The node's assembly,
 * typeName and functionName attributes pick the method, arguments are matched to its parameters by
 * name, and its boolean result is returned. HandlerXML must be set before CheckSecurity, which
 * re-reads all three values on each call and overwrites the other three properties.
 */
namespace Brareza.AssetContractCommon.Operation
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Xml;
	using Brareza.NS.Exceptions;
	using Brareza.NS.Utilities;
	using Brareza.NS;
	using Brareza.NS.Security;
	using Brareza.DotNetLib.Collections;

	public class SecurityHandler: IOperationSecurityHandler
	{
		private string m_assembly;
		private string m_handlerTypeName;
		private string m_handlerFunctionName;
		private XmlNode m_handlerXML;

		public string HandlerAssembly
		{
			set
			{
				m_assembly = value;
			}
			get
			{
				return m_assembly;
			}
		}

		public string HandlerTypeName
		{
			set
			{
				m_handlerTypeName = value;
			}
			get
			{
				return m_handlerTypeName;
			}
		}

		public string FunctionName
		{
			set
			{
				m_handlerFunctionName = value;
			}
			get
			{
				return m_handlerFunctionName;
			}
		}

		public XmlNode HandlerXML
		{
			set
			{
				m_handlerXML = value;
			}
			get
			{
				return m_handlerXML;
			}
		}
	


		public bool CheckSecurity(ParameterValueCollection inputParameters, IList<string> UserRoles)
		{


			ParseHandlerXML();
			Assembly A = Assembly.Load(HandlerAssembly);

			object o = ClassActivator.CreateInstance(A.FullName, HandlerTypeName);

			Type customHandler = o.GetType();
			MethodInfo MInfo = customHandler.GetMethod(FunctionName);
			ParameterInfo[] pInfo = MInfo.GetParameters();
			object[] pValues = new object[pInfo.Length];
			int i=0;
			// A parameter named UserRoles receives the role list. Any other parameter is looked up
			// by name in inputParameters and stays null when absent.
			foreach(ParameterInfo pInf in pInfo)
			{
				object val =null;
		
				if(pInf.Name == "UserRoles")
				{
					val = UserRoles;
				}
				else
				{
					inputParameters.TryGetValue(pInf.Name, out val);
				}
				pValues[i]=val;
				i= i+1;
			}
			// These flags bind only a public static method. Its result is cast to bool, so the
			// handler must return a bool.
			object oResult = customHandler.InvokeMember(FunctionName, BindingFlags.Static|BindingFlags.Public|BindingFlags.InvokeMethod, null, o, pValues,null, null, null);
			return (bool)oResult;

		}

		protected void ParseHandlerXML()
		{
			HandlerAssembly = this.HandlerXML.Attributes["assembly"].Value;
			FunctionName = this.HandlerXML.Attributes["functionName"].Value;
			HandlerTypeName = this.HandlerXML.Attributes["typeName"].Value;
		}

	}
}
