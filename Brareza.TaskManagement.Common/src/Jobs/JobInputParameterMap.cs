using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.Jobs
{
	/// <summary>
	/// This is a dictionary class used to map input parameters of a task to the values
	/// that should be passed to those parameters when the task is run.  
	/// </summary>
	[Serializable]
    public class JobInputParameterMap : Dictionary<JobNodeGuid, ParameterValueCollection>
	{
		public JobInputParameterMap() : base()
		{
		}

		/// <summary>
		/// Supports deserializing the class
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected JobInputParameterMap( SerializationInfo info, StreamingContext context ) : base(info, context)
		{
		}

		/// <summary>
		/// Writes the object to xml
		/// </summary>
		/// <param name="wr"></param>
		/// <returns></returns>
		public void ToXml( XmlTextWriter wr )
		{
			using( new ElementWriter(wr, "inputMap") )
			{
				// The input map is written in dictionary order, and the reader does not depend on
				// that order.
				foreach( JobNodeGuid nodeGuid in this.Keys )
				{
					ParameterValueCollection list = this[nodeGuid];
					using( new ElementWriter(wr, "input") )
					{
						wr.WriteAttributeString("nodeGuid", nodeGuid.ToString());                
						// The true flag is passed through to ParameterValueCollection.ToXml, and
						// FromXml below reads the same "params" element back.
						list.ToXml(wr, "params", true);
					}
				}
			}
		}

		/// <summary>
		/// Pulls the object from the xml reader provided
		/// </summary>
		/// <param name="r"></param>
		protected void OnFromXml( XmlReader r )
		{
			XmlTextReaderHelper.MoveToExpectedNode( r, "inputMap");
				
			if( !r.IsEmptyElement )
			{
				XmlNodeSetReader reader = new XmlNodeSetReader(r);
				while( reader.Next() )
				{
					// Empty input elements are skipped, so a node whose entry was written with no
					// content is not restored.
					if( !r.IsEmptyElement )
					{
						// The element name is compared without regard to case.
						if( String.Compare(r.Name,"input",true) != 0 )
						{
							throw new Exception("Unexpected node \"" + r.Name + "\"");
						}
						JobNodeGuid nodeGuid = new JobNodeGuid(r.GetAttribute("nodeGuid"));
					
                        ParameterValueCollection parameters = ParameterValueCollection.FromXml(r, "params");
                        // A duplicate nodeGuid in the XML makes Add throw.
                        this.Add(nodeGuid, parameters);
                    }                    
                }
			}
		}

		/// <summary>
		/// Converts an XML structure into an object
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		static public JobInputParameterMap FromXml( XmlReader r )
		{
			JobInputParameterMap result = new JobInputParameterMap();
			result.OnFromXml( r );
			return result;
		}

        /// <summary>
        /// Returns true if the specific job node guid is referenced in a variable outside of its job
        /// node
        /// </summary>
        /// <param name="nodeGuid"></param>
        /// <returns></returns>
        public virtual bool IsJobNodeReferenced(JobNodeGuid nodeGuid)
        {
            bool result = false;

            // go thru each parameter value collection
            foreach (ParameterValueCollection parameters in this.Values)
            {
                // for each parameter check if its a variable reference
                foreach (String key in parameters.Keys)
                {
                    object value = parameters[key];

                    // Only references of type PreviousTaskOutputParameterValue count; literal
                    // values never block a delete.
                    if (value != null && value is PreviousTaskOutputParameterValue && ((PreviousTaskOutputParameterValue)value).JobNodeGuid == nodeGuid)
                    {
                        result = true;
                        break;
                    }
                }

                if (result)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Clones each of the parameter list
        /// </summary>
        /// <returns></returns>
        public JobInputParameterMap Clone()
        {
            JobInputParameterMap result = new JobInputParameterMap();

            foreach (JobNodeGuid key in this.Keys)
            {
                // Each collection is cloned, so the copy's parameter lists are separate from this
                // map's, while the keys themselves are shared.
                result.Add(key, this[key].Clone());
            }

            return result;

        }
	}
}
