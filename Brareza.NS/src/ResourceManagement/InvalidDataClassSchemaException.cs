using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ResourceManagement
{
	// Inventory data names a column its data class does not have.
	[Serializable]
	public class InvalidDataClassSchemaException : BrireRenException
	{
		public InvalidDataClassSchemaException(Guid dataClassGuid, string message) : base(message)
		{
			DataClassGuid = dataClassGuid;
		}

		protected InvalidDataClassSchemaException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DataClassGuid = (Guid)info.GetValue("DataClassGuid", typeof(Guid));
		}

		public Guid DataClassGuid { get; private set; }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("DataClassGuid", DataClassGuid);
		}
	}
}
