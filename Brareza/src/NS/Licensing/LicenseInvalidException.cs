/*
 * Exception for licensing failures that carries an error category and an optional product GUID;
 * constructors that omit either one set ErrorType.Unknown and Guid.Empty. Runtime serialization
 * round-trips both values: GetObjectData writes them under fixed keys and the protected
 * constructor reads them back, so the key names in both places must stay identical.
 */
using System;
using System.Security.Permissions;
using Brareza.NS.Exceptions;

namespace Brareza.NS.Licensing
{
	[Serializable]
	public class LicenseInvalidException : BrireRenException
	{
		/// <summary>
		/// Unknown is the category used by every constructor that takes no ErrorType argument.
		/// </summary>
		public enum ErrorType
		{
			ServerError,
			VerificationError,
			Unknown
		}

		private Guid _productGuid;
		private readonly ErrorType _errorType;

		#region Constructors

		public LicenseInvalidException()
		{
			_errorType = ErrorType.Unknown;
			_productGuid = Guid.Empty;
		}

		public LicenseInvalidException(string message)
			: base(message)
		{
			_errorType = ErrorType.Unknown;
			_productGuid = Guid.Empty;
		}

		public LicenseInvalidException(string message, Exception ex)
			: base(message, ex)
		{
			_errorType = ErrorType.Unknown;
			_productGuid = Guid.Empty;
		}

		public LicenseInvalidException(ErrorType type)
			: base()
		{
			_productGuid = Guid.Empty;
			_errorType = type;
		}

		public LicenseInvalidException(ErrorType type, string message)
			: base(message)
		{
			_productGuid = Guid.Empty;
			_errorType = type;
		}

		public LicenseInvalidException(Guid productGuid, string message)
			: base(message)
		{
			_productGuid = productGuid;
			_errorType = ErrorType.Unknown;
		}

		public LicenseInvalidException(Guid productGuid, ErrorType type, string message)
			: base(message)
		{
			_productGuid = productGuid;
			_errorType = type;
		}

		#endregion Constructors

		protected LicenseInvalidException(System.Runtime.Serialization.SerializationInfo info,
		   System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			// The keys must match those written in GetObjectData; GetValue throws a
			// SerializationException if a key is absent from the stream.
			_productGuid = (Guid) info.GetValue("m_ProductGuid", _productGuid.GetType());
			_errorType = (ErrorType) info.GetValue("m_ErrorType", _errorType.GetType());
		}

		public ErrorType Type => _errorType;

		public Guid ProductGuid => _productGuid;

		[SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand,
			SerializationFormatter = true)]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
		   System.Runtime.Serialization.StreamingContext context)
		{
			// The two fields are added before the base data, under the same keys the deserializing
			// constructor expects.
			info.AddValue("m_ProductGuid", _productGuid, _productGuid.GetType());
			info.AddValue("m_ErrorType", _errorType, _errorType.GetType());
			base.GetObjectData(info, context);
		}
	}
}
