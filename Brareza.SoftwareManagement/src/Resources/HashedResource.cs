using System;
using System.IO;
using Brareza.NS.Exceptions;
using Brareza.NS.ResourceManagement;
using Brareza.SoftwareManagement.Extensions;

namespace Brareza.SoftwareManagement.Resources
{
	public class HashedResource : ResourceManagementItem
	{
		protected HashedResource(Guid guidResourceType) : base(guidResourceType)
		{
		}

		/// <summary>
		/// The hash of the file's content, as file resources are keyed by.
		/// </summary>
		public static string GenerateHash(string filePath)
		{
			using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				return fs.GetSym5Hash();
		}

		/// <summary>
		/// Adds the key beside the keys held; throws when another resource of this type holds it.
		/// </summary>
		public override void AddKey(ResourceKey key)
		{
			ThrowIfKeyTaken(key);
			Keys.Add(key);
		}

		/// <summary>
		/// Puts the key in place of the held keys of its name; throws when another resource of this type holds it.
		/// </summary>
		public void ReplaceKey(ResourceKey key)
		{
			ThrowIfKeyTaken(key);
			Keys.RemoveAll(k => k.Name == key.Name);
			Keys.Add(key);
		}

		private void ThrowIfKeyTaken(ResourceKey key)
		{
			Guid owner;
			try
			{
				owner = Brareza.NS.ResourceManagement.Resource.GetResourceByKey(ResourceTypeGuid, key).Guid;
			}
			catch (BrireRenItemNotFoundException)
			{
				return;
			}
			if (owner != Guid)
				throw new BrireRenItemAlreadyExistsException("The key " + key.Name + "=" + key.Value + " is already held by resource " + owner.ToString("B") + ".");
		}

		/// <summary>
		/// Whether an import replaces a resource that already exists under the same key.
		/// </summary>
		protected virtual bool RelocateIfExists
		{
			get { return false; }
		}
	}
}
