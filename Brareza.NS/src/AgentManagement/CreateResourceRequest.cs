/*
 * Wraps the static CreateResourceHandler.CreateResource in an instance method, passing the XML
 * string through and returning its result unchanged.
 */
using System;
using System.Data.SqlClient;
using Brareza.NS.Logging;
using System.Security.Cryptography.X509Certificates;
using Brareza.NS.Security;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StringResources;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.ResourceManagement.DataAccessLayer;

using RM = Brareza.NS.ResourceManagement;

namespace Brareza.NS.AgentManagement
{
	/// <summary>
	/// Summary description for CreateResourceRequest.
	/// </summary>
	[Obsolete("This class is being made internal.")]
	public class CreateResourceRequest
	{
		/// <summary>
		/// The class holds no state, so every instance behaves alike, and how null or malformed xml
		/// is handled rests with the handler.
		/// </summary>
		[Obsolete("This method is being made internal and static.")]
		public string CreateResource(string xml)
		{
			return CreateResourceHandler.CreateResource(xml);
		}
	}
}
