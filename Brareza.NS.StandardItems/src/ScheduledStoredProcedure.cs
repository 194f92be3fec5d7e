/*
 * Defines a scheduled item that, on each OnSchedule call, either runs a public instance method of
 * a type loaded by reflection or executes a named database stored procedure. The choice comes from
 * four string fields that OnFromXml fills from a storedProcedure element and OnToXml writes back.
 * The type attribute "DAL" selects the assembly/type/method trio and "Name" selects the procedure
 * name. When all three DAL fields are set they take priority over the name, both when saving and
 * when running. Errors during a run are logged rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace  Brareza.NS.StandardItems
{
	#region Scheduled Stored Procedure

	/// <summary>
	/// A Stored Procedure that can be run at once or many times in a schedule,
	/// reacting to background events. Follows the structured query specification.
	/// </summary>
	[Serializable]
	[Guid("D2C110B4-2C7E-4AB5-B320-C268AD150857")]
	public class ScheduledStoredProcedure : Item, IItemScheduling
	{
		public ScheduledStoredProcedure() { }

		#region Properties

		public string StoredProcedureAssembly
		{
			get { return m_storedProcedureAssembly; }
			set { m_storedProcedureAssembly = value; }
		}

		public string StoredProcedureType
		{
			get { return m_storedProcedureType; }
			set { m_storedProcedureType = value; }
		}

		public string StoredProcedureMethod
		{
			get { return m_storedProcedureMethod; }
			set { m_storedProcedureMethod = value; }
		}

		public string StoredProcedureName
		{
			get { return m_storedProcedureName; }
			set { m_storedProcedureName = value; }
		}

		#endregion

		#region Item Overrides

		protected override void OnFromXml(XmlNode itemNode)
		{
			// Let the base do its magic
			base.OnFromXml(itemNode);

			// First find the type of the stored procedure bindings.
			string sWrapperType = String.Empty;
			// The type attribute is optional; without it sWrapperType stays empty, neither branch
			// below matches, and all four fields keep their current values.
			XmlNode nTypeNode = itemNode.SelectSingleNode("storedProcedure/@type");
			if ( nTypeNode != null )
			{
				sWrapperType = nTypeNode.Value;
			}

			// Compared ignoring case, so "dal" also selects the reflection form; each child
			// element is optional, and a missing one leaves its field unchanged.
			if ( String.Compare( sWrapperType, "DAL", true ) == 0 )
			{
				XmlNode nodeAssembly = itemNode.SelectSingleNode("storedProcedure/assembly");
				if (nodeAssembly != null) m_storedProcedureAssembly = nodeAssembly.InnerText;

				XmlNode nodeType = itemNode.SelectSingleNode("storedProcedure/type");
				if (nodeType != null) m_storedProcedureType = nodeType.InnerText;

				XmlNode nodeMethod = itemNode.SelectSingleNode("storedProcedure/method");
				if (nodeMethod != null) m_storedProcedureMethod = nodeMethod.InnerText;
			}
			else if ( String.Compare( sWrapperType, "Name", true ) == 0 )
			{
				XmlNode nodeName = itemNode.SelectSingleNode("storedProcedure/name");
				if (nodeName != null) m_storedProcedureName = nodeName.InnerText;
			}
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			// Let the base do its magic
			base.OnToXml (xmlBuilder);

			// All three reflection fields must be non-empty for the DAL form to be written. If any
			// of them is empty the name form is written instead, and if the name is empty too, no
			// storedProcedure element is written.
			if ( !String.IsNullOrEmpty( m_storedProcedureAssembly ) &&
				!String.IsNullOrEmpty( m_storedProcedureType ) &&
				!String.IsNullOrEmpty( m_storedProcedureMethod ) )
			{
				xmlBuilder.WriteStartElement("storedProcedure");
					xmlBuilder.WriteAttributeString( "type", "DAL" );
					xmlBuilder.WriteElementString("assembly", m_storedProcedureAssembly);
					xmlBuilder.WriteElementString("type", m_storedProcedureType);
					xmlBuilder.WriteElementString("method", m_storedProcedureMethod);
				xmlBuilder.WriteEndElement();	
			}
			else if ( !String.IsNullOrEmpty( this.m_storedProcedureName ) )
			{

				xmlBuilder.WriteStartElement("storedProcedure");
					xmlBuilder.WriteAttributeString( "type", "Name" );
					xmlBuilder.WriteElementString("name", this.m_storedProcedureName);
				xmlBuilder.WriteEndElement();	
			}
		}

		/// <summary>
		/// Period execution performed by the scheduler.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void OnSchedule(string identifier)
		{
			// Find which method was used...
			string sMethod = "Unknown";

			// sMethod is set before each invocation so that the catch below can report which form
			// failed.
			try
			{
				// check the method used
				if ( !String.IsNullOrEmpty( m_storedProcedureAssembly ) &&
						!String.IsNullOrEmpty( m_storedProcedureType ) &&
						!String.IsNullOrEmpty( m_storedProcedureMethod ) )
				{
					// Set the method.
					sMethod = "DAL";
					this.InvokeDALMethod();
				}
				else if( !String.IsNullOrEmpty( this.m_storedProcedureName ) )
				{
					// Set the method.
					sMethod = "Name";
					this.InvokeStoredProcedure();
				}
				else
				{
					// With no usable configuration the run is only logged as an error; nothing is
					// thrown back to the scheduler.
					EventLog.ReportError( "The scheduled task does not contain a valid stored procedure or DAL wrapper.", MethodBase.GetCurrentMethod().ReflectedType.Name );
				}
			}
			catch ( Exception e )
			{
				// Log it.
				EventLog.ReportError( String.Format( "Unable to invoke the stored procedure (Invoke Method: {0}, Exception: {1}).", sMethod, e.ToString() ), MethodBase.GetCurrentMethod().ReflectedType.Name );
			}
		}
		#endregion

		#region InvokeMethods

		/// <summary>
		/// Executes a method found in an provider.
		/// </summary>
		private void InvokeDALMethod()
		{
			// The context stays open for the whole reflective call and is disposed when the using
			// block ends, including when the call throws.
			using ( DatabaseContext context = DatabaseContext.GetContext() )
			{
				// Assembly.Load takes an assembly name. GetType returns null for an unknown type
				// name, and the GetProperty call then throws NullReferenceException, which
				// OnSchedule logs.
				Assembly scheduledAssembly = Assembly.Load( this.m_storedProcedureAssembly );
				Type scheduledType = scheduledAssembly.GetType( this.m_storedProcedureType );

				// Grab an instance of the class holding the method
				PropertyInfo staticProperty = scheduledType.GetProperty( "Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy );	
				// The type must expose a public static Instance property, found through
				// FlattenHierarchy also when declared on a base type; its value becomes the target
				// of the method call. Without such a property, staticProperty is null and this
				// line throws.
				object methodObject = staticProperty.GetValue( null, null );

				// Make the call
				scheduledType.InvokeMember( this.m_storedProcedureMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, methodObject, new object[] {} );
			}
		}

		private void InvokeStoredProcedure()
		{

			using ( DatabaseContext context = DatabaseContext.GetContext() )
			{
				// The command is cast to SqlCommand by way of object; if the context creates any
				// other command type, the cast throws InvalidCastException.
				SqlCommand cmd = (SqlCommand)(object) context.CreateCommand(this.m_storedProcedureName);

				// Setting CommandType makes the text run as a procedure name rather than as SQL;
				// no parameters are added, so the procedure must need none.
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.ExecuteNonQuery();
			}
		}

		#endregion

		/// <summary>
		/// All four fields start as empty strings, so the String.IsNullOrEmpty checks treat an
		/// unconfigured item as having neither form.
		/// </summary>
		protected string m_storedProcedureAssembly = string.Empty;
		protected string m_storedProcedureType = string.Empty;
		protected string m_storedProcedureMethod = string.Empty;
		protected string m_storedProcedureName= String.Empty;
	}

	#endregion
}
