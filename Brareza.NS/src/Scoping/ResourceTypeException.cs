/*
 * Builds an exception that can carry the identifier of a rejected resource and the type
 * identifiers it was expected to match, and appends both to its message when both are present.
 * Constructors that take them set the two fields, the serialization constructor restores them, and
 * GetObjectData writes them under the same keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using Brareza.NS.Exceptions;

namespace Brareza.NS.Scoping
{
	/// <summary>
	/// This exception is thrown from ResourceCollection.Add when
	/// the ResourceCollection has a resource type filter applied
	/// and the given resource does not match the given resource
	/// type.
	/// </summary>
	[Serializable]
	public class ResourceTypeException : BrireRenException
	{
		#region Private Class Members

		private Guid m_resourceGuid = Guid.Empty;
		private IList<Guid> m_resourceTypeGuids;

		#endregion

		public Guid ResourceGuid
		{ 
			get { return m_resourceGuid; }
		}

		public IList<Guid> ResourceTypeGuids 
		{
			get
			{
				// The list is created on first read, so callers can fill it after construction.
				if (m_resourceTypeGuids == null)
				{
					m_resourceTypeGuids = new List<Guid>();
				}
				return m_resourceTypeGuids;
			}
		}

		public override string Message
		{
			get
			{
				// The base text alone is returned unless the resource Guid is non-empty and the
				// type list holds at least one Guid.
				if (ResourceGuid == Guid.Empty || 
					m_resourceTypeGuids == null || 
					m_resourceTypeGuids.Count <= 0)
				{
					return base.Message;
				}

				StringBuilder sb = new StringBuilder();
				bool first = true;
				// The "B" format wraps each Guid in braces, so two types give "{…}, {…}", with a
				// separator only before the second and later entries.
				foreach (Guid guid in ResourceTypeGuids)
				{
					if (first)
					{
						sb.Append(guid.ToString("B"));
						first = false;
					}
					else
					{
						sb.AppendFormat(", {0}", guid.ToString("B"));
					}
				}
				// The details follow the base message after a single space.
				return base.Message
				  + String.Format(" Resource Guid: {0}; Expected Resource Type Guids: {1}",
					ResourceGuid.ToString("B"),
					sb.ToString());
			}
		}


		#region Constructors

		public ResourceTypeException()
			: base("This scope set only accepts resources of a particular type. The resource being added does not derive from this type.")
		{
		}

		public ResourceTypeException(Guid resourceGuid, IList<Guid> resourceTypeGuid)
			: base("This scope set only accepts resources of a particular type. The resource being added does not derive from this type.")
		{
			m_resourceGuid = resourceGuid;
			m_resourceTypeGuids = resourceTypeGuid;
		}

		public ResourceTypeException(string message)
			: base(message)
		{ }

		public ResourceTypeException(Guid resourceGuid, IList<Guid> resourceTypeGuids, string message)
			: base(message)
		{
			m_resourceGuid = resourceGuid;
			m_resourceTypeGuids = resourceTypeGuids;
		}

		public ResourceTypeException(string message, Exception inner)
			: base(message, inner)
		{ }

		public ResourceTypeException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// These keys must match those written in GetObjectData; SerializationInfo.GetValue
			// throws if a key is absent.
			m_resourceGuid = (Guid)info.GetValue("resourceGuid", typeof(Guid));
			m_resourceTypeGuids = (IList<Guid>)info.GetValue("resourceTypeGuids", typeof(IList<Guid>));
		}

		#endregion

		/// <summary>
		/// We need to handle serializing our custom members that aren't strings.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("resourceGuid", m_resourceGuid);
			// The list is stored under its declared interface type, which lets the serialization
			// constructor cast it back to IList<Guid>.
			info.AddValue("resourceTypeGuids", m_resourceTypeGuids, typeof(IList<Guid>));
		}
	}
}
