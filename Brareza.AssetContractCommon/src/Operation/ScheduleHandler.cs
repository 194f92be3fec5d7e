/*
 * Loads an item by the guid named in its handler XML and copies input parameters onto the item's
 * public instance properties, matched by name. It then calls a method named in the same XML. A
 * property with a setter gets the parameter value assigned directly. A get-only property whose
 * type implements IList is cleared and refilled instead. HandlerXML must be set before Execute,
 * which rereads its attributes on every call.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Brareza.NS;
using Brareza.TaskManagement.Common.Execution;

using Brareza.DotNetLib.Collections;

using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;

namespace Brareza.AssetContractCommon.Operation
{
	/// <summary>
	/// Operation handler that sets the properties of a scheduled item and invokes one of its functions.
	/// </summary>
	public class ScheduleHandler: IOperationHandler
	{
		#region Private members
		private string	m_handlerFunctionName;
		private string  m_ItemGuid;

        private XmlNode m_handlerXml;
		#endregion
		#region Properties
		public string FunctionName 
		{
			get 
			{
				return m_handlerFunctionName;
			}
			set 
			{
				m_handlerFunctionName = value;
			}
		}

        public string   ItemGuid
        {
            get
            {
                return m_ItemGuid;
            }
            set
            {
                m_ItemGuid = value;
            }
        }

        public XmlNode HandlerXML 
		{
			get 
			{ 
				return m_handlerXml;		
			}
			set 
			{ 
				m_handlerXml = value; 
			}
		}
		#endregion
		
        #region IOperationHandler Members
		public ExecutionResult Execute(ParameterValueCollection inputParams, ParameterValueCollection outputParams)
		{
            object parameterValue = null;

			// Must run first, because ItemGuid and FunctionName come only from HandlerXML.
			ParseHandlerXML();

            Item schedule = Item.GetItem<Item>(new Guid(ItemGuid));
            // GetType returns the runtime subclass, so properties and the method are found on the
            // concrete item class.
            Type scheduleResourceType = schedule.GetType();

            System.Reflection.PropertyInfo[] properties = scheduleResourceType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach(System.Reflection.PropertyInfo property in properties)
            {
                MethodInfo propertySet = property.GetSetMethod();
                if(propertySet == null)
                {
                    // GetInterface matches on the simple name, so this finds the non-generic IList
                    // and skips types that implement only IList<T>.
                    object interfaceCollection = property.PropertyType.GetInterface("IList");
                    if (interfaceCollection != null)
                    {
                        if (inputParams.TryGetValue(property.Name, out parameterValue))
                        {
                            IList currentCollection = property.GetValue(schedule, null) as IList;
                            // Clearing before copying makes the collection equal to the
                            // parameter's contents: with existing {a,b} and parameter {c}, it ends
                            // as {c}.
                            currentCollection.Clear();

                            IList newCollection = parameterValue as IList;
                            foreach(object item in newCollection)
                            {
                                currentCollection.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    if (inputParams.TryGetValue(property.Name, out parameterValue))
                    {
                        property.SetValue(schedule, parameterValue, null);
                    }
                }
            }

			// The method is looked up by name alone and given the guid string as its only
			// argument, so it must take one string parameter.
			MethodInfo method = scheduleResourceType.GetMethod(FunctionName);
			method.Invoke( schedule, new object[]{ItemGuid.ToString()});

			return ExecutionResult.Completed(0, true, outputParams);
         }
        #endregion

		#region misc functions
		protected void ParseHandlerXML()
		{
            // Read Path of handler
            ItemGuid = HandlerXML.Attributes["scheduleGuid"].Value; 
            FunctionName = HandlerXML.Attributes["functionName"].Value;
			
		}
		
		#endregion
	}
}
