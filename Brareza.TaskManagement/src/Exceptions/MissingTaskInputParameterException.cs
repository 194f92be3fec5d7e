using System;
using System.Runtime.Serialization;
using System.Security.Permissions;			

namespace Brareza.TaskManagement.Exceptions
{
	///<summary>Exception thrown when a task can't be executed because some of it's required input parameters is missing.</summary>
	[Serializable] 
	public class MissingTaskInputParameterException : System.Exception
	{
		/// <summary>
		/// Null is allowed and changes Message to a generic text.
		/// </summary>
		private string[] m_missingParameterNames;
		private Guid m_taskInstanceGuid = Guid.Empty;

		#region Serialization Support
		protected MissingTaskInputParameterException( System.Runtime.Serialization.SerializationInfo info , System.Runtime.Serialization.StreamingContext context) 
            : base(info, context)
		{
			// The GUID is stored as a string, so the keys and formats here must match
			// GetObjectData exactly.
			this.m_taskInstanceGuid = new Guid(info.GetString("taskInstanceGuid"));
			this.m_missingParameterNames = (string[])info.GetValue("missingParameterNames", typeof(string[]));
		}

		/// <summary>
		/// Both fields are written in addition to the base data; renaming a key breaks
		/// deserialization of existing payloads.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)] 
		public override void GetObjectData(SerializationInfo info , StreamingContext context)  
		{ 
			base.GetObjectData (info , context) ; 
			info.AddValue("taskInstanceGuid", this.m_taskInstanceGuid.ToString()); 
			info.AddValue("missingParameterNames", this.m_missingParameterNames ); 
		}
		#endregion // Serialization Support

        ///<summary>Creates an exception.</summary>
        /// <param name="taskInstanceGuid"><see cref="Guid"/> of taskInstance. Used by Presentation tier to sort out most likely cause of this error to the user.</param>
        /// <param name="missingParameterNames">Array of missing parameter names.</param>
		public MissingTaskInputParameterException( Guid taskInstanceGuid, string[] missingParameterNames ) 
		{
			this.m_taskInstanceGuid = taskInstanceGuid;
			this.m_missingParameterNames = missingParameterNames;
		}

		public override string Message 
		{
			get 
			{
				if( this.m_missingParameterNames != null ) 
				{
					string missingParameterNamesList = String.Empty;
					foreach( string name in this.m_missingParameterNames ) 
					{
						// Example: names a and b give "'a','b'" after the trailing comma is
						// trimmed; an empty array gives "''"-free text, just a blank list.
						missingParameterNamesList += "'"+name+"',";
					}
					missingParameterNamesList = missingParameterNamesList.TrimEnd(',');
                    return string.Format( "Unable to execute task. The required input parameters {0} were missing." , missingParameterNamesList );
				}
				else
				{
					return "Unable to execute task. Required input parameters were missing.";
				}
			}
		}
	}
} 
