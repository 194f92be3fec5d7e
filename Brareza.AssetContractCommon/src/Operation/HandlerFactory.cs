using System;
using System.Xml;

namespace Brareza.AssetContractCommon.Operation
{
	public class HandlerFactory
	{
		/// <summary>
		/// Returns a handler for the last "handler" node of type "Security", or null when there is
		/// none.
		/// </summary>
		public static IOperationSecurityHandler GetSecurityHandler( Operation operation )
		{
			IOperationSecurityHandler secHandler = null;

			XmlNodeList list = operation.HandlerXML.SelectNodes("handler");

			foreach(XmlNode node in list)
			{
				// A handler node without a "type" attribute makes this line throw a
				// NullReferenceException.
				string handlerType = node.Attributes["type"].Value;

				if (handlerType.Equals("Security"))
				{
					secHandler = new SecurityHandler();
					secHandler.HandlerXML = node;
				}
			}

			return secHandler;
		}
		
		/// <summary>
		/// This static function returns an appropriate IOperationHandler based on the serialized 
		/// representation of Handler (it should be defined in the operation definition).
		/// </summary>
		/// <param name="operation">Operation object with the handler defined in its definition</param>
		/// <returns>An appropriate IOperationHandler; an exception is thrown if there is no handler
		/// defined in the operation definition.
		/// </returns>
		public static IOperationHandler GetHandler(Operation operation)
		{
			IOperationHandler retVal = null;
			// The first StaticFunction or Schedule node wins; later nodes are not examined.
			XmlNodeList list = operation.HandlerXML.SelectNodes("handler");
			
			foreach (XmlNode node in list)
			{
				string handlerType = node.Attributes["type"].Value;

				// Add other handlers as more handler types are developed.
				if (handlerType.Equals("StaticFunction"))
				{
					retVal = new StaticMethodHandler();
					retVal.HandlerXML = node;
					
					return retVal;
				}
				if (handlerType.Equals("Schedule"))
				{
					retVal = new ScheduleHandler();
					retVal.HandlerXML = node;
					return retVal;
				}
			}
			// if we arrive here, it means that the definition is messed up. Might as well throw an exception
			throw new ArgumentException("Incorrect handler xml: no handler type specified");
		}
	}
}
