using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;

namespace Brareza.NS.AgentManagement
{
	// Protection of data exchanged with agents. The registration states match the task
	// server's EndpointTrustState values (0, 1, 2).
	public static class AgentDataProtection
	{
		public enum AgentTrustState
		{
			ManagedRegistration = 0,
			LegacyRegistration = 1,
			RevokedRegistration = 2,
			Unknown = 3,
			Untrusted = 4,
			NeverTrust = 5,
			TrustedRequest = 6,
			Iffy = 7,
			Trusted = ManagedRegistration,
			Legacy = LegacyRegistration,
			Revoked = RevokedRegistration,
			AgentTrust_Revoked = RevokedRegistration
		}

		// Public keys read from the database, until a revocation or new trust invalidates them.
		private static readonly ConcurrentDictionary<Guid, byte[]> PublicKeys = new ConcurrentDictionary<Guid, byte[]>();

		// The registered trust state of the agent; Unknown when it has no registration.
		public static AgentTrustState GetAgentTrustState(Guid resourceGuid)
		{
			AgentTrustState state;
			return GetAgentTrustStates(new[] { resourceGuid }).TryGetValue(resourceGuid, out state) ? state : AgentTrustState.Unknown;
		}

		// The registered trust states of the agents; agents without a registration are absent.
		public static Dictionary<Guid, AgentTrustState> GetAgentTrustStates(IEnumerable<Guid> resourceGuids)
		{
			return DatabaseAbilities.ExecuteContainer("exec spGetAgentTrustStates @ResourceGuids", new Dictionary<Guid, AgentTrustState>(),
				(reader, states) => states[reader.GetGuid(0)] = (AgentTrustState)reader.GetInt32(1),
				"@ResourceGuids", string.Join(",", resourceGuids));
		}

		// The agent's registered public key (the ECDH P-256 key in the agent's own format), or null.
		public static byte[] ReadResourcePublicKeyInSMAFormat(Guid resourceGuid)
		{
			return PublicKeys.GetOrAdd(resourceGuid, guid => DatabaseAbilities.ExecuteScalar("exec spGetResourcePublicKey @ResourceGuid", "@ResourceGuid", guid) as byte[]);
		}

		public static void InvalidatePublicKey(Guid resourceGuid)
		{
			byte[] removed;
			PublicKeys.TryRemove(resourceGuid, out removed);
		}

		// The agent's symmetric key as base64.
		public static string GetResourceEncryptionKey(Guid resourceGuid)
		{
			string key = DatabaseAbilities.ExecuteScalarString("exec spGetResourceEncryptionKey @ResourceGuid", "@ResourceGuid", resourceGuid);
			if (string.IsNullOrEmpty(key))
				throw new NSComException("No encryption key is registered for the resource " + resourceGuid.ToString("B") + ".", unchecked((int)0x80004005));
			return key;
		}

		// Encrypts data for the agent with its key (AES, the random IV first); addSignature appends an HMAC-SHA256 of that with the key.
		public static byte[] EncryptPolicyContent(Guid resourceGuid, byte[] data, bool addSignature)
		{
			byte[] key = Convert.FromBase64String(GetResourceEncryptionKey(resourceGuid));
			byte[] encrypted;
			using (var aes = Aes.Create())
			{
				aes.Key = key;
				aes.GenerateIV();
				using (var output = new MemoryStream())
				{
					output.Write(aes.IV, 0, aes.IV.Length);
					using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
						crypto.Write(data, 0, data.Length);
					encrypted = output.ToArray();
				}
			}
			if (!addSignature)
				return encrypted;
			using (var hmac = new HMACSHA256(key))
			{
				byte[] signature = hmac.ComputeHash(encrypted);
				byte[] signed = new byte[encrypted.Length + signature.Length];
				Buffer.BlockCopy(encrypted, 0, signed, 0, encrypted.Length);
				Buffer.BlockCopy(signature, 0, signed, encrypted.Length, signature.Length);
				return signed;
			}
		}
	}
}
