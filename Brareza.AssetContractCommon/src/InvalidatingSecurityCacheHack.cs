/*
 * Serializable marker that captures the authenticated user name when created and, when
 * deserialized, invalidates that trustee's entries in the security cache. GetObjectData stores the
 * name under trusteeName, which the deserialization constructor reads back.
 */
using System;
using System.Runtime.Serialization;
using Brareza.NS.Security;

namespace Brareza.AssetContractCommon
{
	[Serializable]
	class InvalidatingSecurityCacheHack : ISerializable
	{
		private string loggedInUser;
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			if(info == null) 
			{
				throw new System.ArgumentNullException("info", "Info must not be null.");
			}
			info.AddValue("trusteeName", loggedInUser);
		}

		protected InvalidatingSecurityCacheHack(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			if (info == null) 
			{
				throw new System.ArgumentNullException("info", "Info must not be null."); 
			}

			loggedInUser = info.GetString("trusteeName");
			
			// With no stored name, nothing is invalidated.
			if (loggedInUser != null) 
			{
				Trustee trustee = SecurityTrusteeManager.GetTrustee(loggedInUser);
				SecurityCache.InvalidateTrustee(trustee.Identity);
			}
		}

		public InvalidatingSecurityCacheHack()
		{
			loggedInUser = Brareza.NS.Security.SecurityContextManager.GetAuthenticationNameFromContext();
		}
	}
}
