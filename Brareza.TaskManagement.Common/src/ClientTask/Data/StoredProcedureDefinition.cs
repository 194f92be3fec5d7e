using System.Data.SqlClient;
using System.Collections;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Data;
using Brareza.DotNetLib.Xml;

using Brareza.TaskManagement.Common.ClientTask.Configuration;

namespace Brareza.TaskManagement.Common.ClientTask.Data
{
	/// <summary>
	/// Represents a stored procedure definition.
	/// </summary>
	public class StoredProcedureDefinition
	{
		#region Constructor(s)
		/// <summary>
		/// Constructor. Initializes the class.
		/// </summary>
		public StoredProcedureDefinition()
		{
		}

		/// <summary>
		/// Constructor. Initializes the class.
		/// </summary>
		/// <param name="command">Command (stored procedure bname).</param>
		/// <param name="paramTypeValue">Parameters' type and value.</param>
		public StoredProcedureDefinition( string command, params object[] paramTypeValue )
		{
			m_command = command;
			m_paramTypeValue = paramTypeValue;
		}

		/// <summary>
		/// Reads the definition at once; the reader must be positioned where FromXml expects
		/// nodeName.
		/// </summary>
		public StoredProcedureDefinition( XmlTextReader r, string nodeName )
		{
			FromXml( r, nodeName );
		}

		#endregion  // ~Constructor(s)

		#region Public methods

		/// <summary>
		/// Converts the object to the XML.
		/// </summary>
		/// <param name="wr">XmlTextWriter.</param>
		public void ToXml( XmlTextWriter wr, string nodeName )
		{
			using( ElementWriter elWriter = new ElementWriter( wr, nodeName ) )
			{
				wr.WriteElementString( "text", m_command );

				// Each parameter is stored under its position as a string key ("0", "1", ...).
				// FromXml looks them up by these keys, so order is kept across a round trip.
				int i = 0;
				ParameterValueCollection parms = new ParameterValueCollection();
				// If no parameters were given, nothing is added, which writes an empty
				// params element.
				if( m_paramTypeValue != null )
				{
					foreach( object param in m_paramTypeValue )
					{
						parms.Add( i.ToString(), param );
						i++;
					}
				}

				parms.ToXml( wr, "params" );
			}
		}

		/// <summary>
		/// Initializes the oject based on the XML.
		/// </summary>
		public void FromXml( XmlTextReader r, string nodeName )
		{
			// Element order matters: nodeName, then text, then params, matching ToXml.
			XmlTextReaderHelper.MoveToExpectedNode( r, nodeName );
			XmlTextReaderHelper.MoveToExpectedNode( r, "text" );
			m_command = r.ReadElementString();
			ParameterValueCollection pvc = ParameterValueCollection.FromXml( r, "params" );
			// Assumes the keys are exactly 0 to Count-1 as ToXml writes them. Any other keys will
			// not line up with the array positions.
			m_paramTypeValue = new object[pvc.Count];
			for( int i=0; i<pvc.Count; i++ )
			{
				m_paramTypeValue[i] =  pvc[i.ToString()];
			}
		}

		#endregion  // ~Public methods

		#region Properties

		/// <summary>
		/// Gets or sets command (stored procedure name).
		/// </summary>
		public string Command
		{
			get{ return m_command; }
			set{ m_command = value;}
		}

		/// <summary>
		/// Gets or sets parameters' type and value.
		/// </summary>
		public object[] ParamTypeValue
		{
			get{ return m_paramTypeValue; }
			set{ m_paramTypeValue = value;}
		}

		#endregion  // ~Properties

		#region Member variables
		/// <summary>
		/// Parameters' type and value.
		/// </summary>
		protected object[] m_paramTypeValue;

		/// <summary>
		/// Command (stored procedure name).
		/// </summary>
		protected string m_command;
		#endregion  // ~Member variables
	}

	/// <summary>
	/// Represents a collection of the StoredProcedureDefinition objects.
	/// </summary>
	public class StoredProcedureDefinitionCollection : CollectionBase
	{
		#region Public methods

		public int Add( StoredProcedureDefinition def )
		{
			return this.InnerList.Add( def );
		}

		#endregion  // ~Public methods

		#region Properties

		public StoredProcedureDefinition this[int index]
		{
			get{ return (StoredProcedureDefinition)this.InnerList[index]; }
			set{ this.InnerList[index] = value; }
		}

		#endregion  // ~Properties
	}
}
