using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.SoftwareManagement.Constants;

namespace Brareza.SoftwareManagement.Utilities
{
	public static class Helpers
	{
		private const string AgentKeyName = "NS.AgentSettings";
		private const int CreateRetries = 3;

		[AttributeUsage(AttributeTargets.Field)]
		public sealed class StringValueAttribute : Attribute
		{
			public StringValueAttribute(string value)
			{
				Value = value;
			}

			public string Value { get; private set; }
		}

		public static string GetStringValue(Enum value)
		{
			FieldInfo field = value.GetType().GetField(value.ToString());
			StringValueAttribute attr = field == null ? null : (StringValueAttribute)Attribute.GetCustomAttribute(field, typeof(StringValueAttribute));
			return attr == null ? value.ToString() : attr.Value;
		}

		public static int ParseInt(string value, int defaultValue)
		{
			int result;
			return int.TryParse(value, out result) ? result : defaultValue;
		}

		public static T ParseEnum<T>(string value, bool ignoreCase, T defaultValue) where T : struct
		{
			T result;
			return Enum.TryParse(value, ignoreCase, out result) ? result : defaultValue;
		}

		public static Guid ParseGuid(string value, Guid defaultValue)
		{
			Guid result;
			return Guid.TryParse(value, out result) ? result : defaultValue;
		}

		public static Guid ConvertToGuid(string value)
		{
			return ParseGuid(value, Guid.Empty);
		}

		public static GuidCollection Guid2Coll(Guid guid)
		{
			GuidCollection coll = new GuidCollection();
			coll.Add(guid);
			return coll;
		}

		public static bool IsPrivilege
		{
			get { return PrivilegePermission.GetEffectivePrivileges().Contains(SecurityPrivilegeSMF.ManageSoftwareLibrary); }
		}

		public static string StrongAgentEncrypt(string data)
		{
			using (SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKeyWithImpersonation(AgentKeyName))
				return BasicCrypto.EncryptToBase64String(data ?? string.Empty, keyInfo);
		}

		public static string StrongAgentEncrypt_NonFIPS(string data)
		{
			using (SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKeyWithImpersonation(AgentKeyName))
				return BasicCrypto.EncryptToBase64String(data ?? string.Empty, keyInfo);
		}

		public static string StrongAgentDecrypt(string data)
		{
			if (string.IsNullOrEmpty(data))
				return string.Empty;
			using (SymmetricKeyInfo keyInfo = SymmetricKeyManager.GetKeyWithImpersonation(AgentKeyName))
				return BasicCrypto.DecryptStringFromBase64String(data, keyInfo);
		}

		public static void LogSecurityError(Exception e, Guid resourceAssociationType)
		{
			EventLog.ReportError("Access to resource association " + resourceAssociationType.ToString("B") + " failed: " + e.Message, "SoftwareManagement");
		}

		public static void CheckReadAccessToAssociation(Guid resourceAssociationType)
		{
			Item.GetItem(resourceAssociationType);
		}

		public static void ExportChildResourceAssociations(ResourceItem resource, XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("childResourceAssociations");
			foreach (IResourceAssociations associations in resource.Data.ChildResourceAssociations)
				associations.Export(xmlBuilder);
			xmlBuilder.WriteEndElement();
		}

		public static void CreateWithRetry(Item item, Guid productGuid)
		{
			for (int attempt = 1; ; attempt++)
			{
				try
				{
					item.Create(productGuid);
					return;
				}
				catch (SqlException e) when (e.Number == Brareza.NS.ErrorCode.SQL_DEADLOCKVICTIM && attempt < CreateRetries)
				{
					EventLog.ReportWarning("Deadlock creating " + item.GetType().Name + ", retrying", "SoftwareManagement");
				}
			}
		}

		public static void SaveOrCreateItem(this Item item, bool retryCreate)
		{
			if (item.IsCreated)
				item.Save();
			else if (retryCreate)
				CreateWithRetry(item, item.ProductGuid);
			else
				item.Create(item.ProductGuid);
		}
	}
}
