using System;
using System.Data;
using System.IO;
using System.Text;
using Brareza.InventoryRuleManagement;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.Resource;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.DataClasses;
using Brareza.SoftwareManagement.Extensions;
using Brareza.SoftwareManagement.Utilities;
using System.Runtime.InteropServices;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Exceptions;
using Brareza.SoftwareManagement.SearchEngine;

namespace Brareza.SoftwareManagement.Resources
{
	[Guid("1F2DBE83-D96F-4960-A79F-B8F6CA689EE5")]
	public class FileResource : HashedResource,ISearchable
	{
		public FileResource() : base( ResourceTypes.File )
		{
		}

		public FileResource(System.Guid guidResourceType) : base(guidResourceType) { }

		/// <summary>
		/// Gets/sets the protection flag to that this file is protected from cleanup thread.
		/// </summary>
		public bool Protected
		{
			// These properties all read and write the single file-details row, so that row must
			// exist before they are used.
			get { return PrimaryFileDetailsRow.Protected; }
			set { PrimaryFileDetailsRow.Protected = value; }
		}

		/// <summary>
		/// Gets/sets the size of the file
		/// </summary>
		public long Size
		{
			get { return PrimaryFileDetailsRow.FileSize; }
			set { PrimaryFileDetailsRow.FileSize = value; }
		}

		/// <summary>
		/// Gets/sets the file extension of the file 
		/// </summary>
		public string Extension
		{
			get { return PrimaryFileDetailsRow.FileExtention; }
			set { PrimaryFileDetailsRow.FileExtention = value; }
		}
		
		public SoftwareManagementCollection ContainedByComponents
		{
			get
			{
				SoftwareManagementCollection col = new SoftwareManagementCollection(Data.ChildResourceAssociations[Brareza.SoftwareManagement.Constants.ResourceAssociations.SoftwareComponentContainsFileGuid]);

				return col;
			}
		}

		/// <summary>
		/// Gets hash value 
		/// </summary>
		/// <param name="hashAlgorithm">guid of hash algorithm</param>
		/// <returns>value of hash</returns>
		public string GetHash(Guid hashAlgorithm)
		{
			string hash = string.Empty;
			// Returns an empty string when no row matches the algorithm; the first matching row
			// wins.
			foreach (DataRow row in Data.Tables[Constants.DataClasses.Hash.TableGuid].Rows)
			{
				if ((Guid)(row["AlgorithmGuid"]) == hashAlgorithm)
				{
					hash = row["Hash"].ToString();
					break;
				}
			}
			return hash;
		}

		/// <summary>
		/// Allows change hash value 
		/// </summary>
		/// <param name="hashAlgorithm">guid of hash algorithm</param>
		/// <param name="hash">value of hash</param>
		public void SetHash(Guid hashAlgorithm, string hash)
		{
			// Every row with the algorithm is updated; when no row exists for it, nothing is added
			// and the call has no effect.
			foreach (DataRow row in Data.Tables[Constants.DataClasses.Hash.TableGuid].Rows)
			{
				if ((Guid)(row["AlgorithmGuid"]) == hashAlgorithm)
				{
					row["Hash"] = hash;
				}
			}
		}

		/// <summary>
		/// Gets whether the file should be replaced if it already exists
		/// </summary>
		protected override bool RelocateIfExists
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Build file resource key
		/// </summary>
		/// <param name="sHash">md5 hashing of file</param>
		/// <param name="size">file size</param>
		/// <returns>resource key</returns>
		public static ResourceKey BuildResourceKey(string sHash, long size)
		{
			// Example: hash "ab12" with size 2048 gives the value "AB12.2048"; the whole value is
			// upper-cased, so callers may pass the hash in either case.
			string strValue = sHash + "." + size.ToString();
			return new ResourceKey(PrimaryKey, strValue.ToUpper());
		}

		private const string PrimaryKey = "filehash.size";

		/// <returns>SoftwareManagementReadOnlyCollection</returns>
		public static SoftwareManagementReadOnlyCollection GetFileResources()
		{
			var guids = FileResourceDAL.Instance.spGetGuids();

			return new SoftwareManagementReadOnlyCollection(guids);
		}

		/// <summary>
		/// Creates a FileResource with the provided info
		/// </summary>
		/// <param name="name">Name of the file</param>
		/// <param name="description">Description of the file </param>
		/// <param name="md5FileHash">MD5 file hash for the file</param>
		/// <param name="size">Size of the file</param>
		/// <param name="extension">Extension of the file</param>
		/// <returns>FileResource</returns>
		public static FileResource CreateFile(string name, string description, string md5FileHash, long size, string extension)
		{
			FileResource file = new FileResource();

			file.Name = name;
			file.Description = description;
			file.Size = size;
			file.Extension = extension;

			// Zero-length files get neither a hash key nor an MD5 hash row and can later be found
			// only by name.
			if ( size != 0 )
			{
				file.Keys.Add(BuildResourceKey(md5FileHash, size));
				file.SetHash(HashAlgorithms.MD5, md5FileHash);
			}

			file.Create(Guids.Product);

			return file;
		}

		/// <summary>
		/// Find the resource guid for the incoming md5File
		/// </summary>
		/// <param name="md5FileHash">file to be searched</param>
		/// <returns>Guid.Empty if resourse was not found,otherwise guid of the resoiurse</returns>
		[Obsolete("Use FindResource(string md5FileHash, long lSize, string sName)")]
		public static Guid FindResource(string md5FileHash, long lSize)
		{
			return FindFileResourceByKey(BuildResourceKey(md5FileHash, lSize));
		}

		private static Guid FindFileResourceByKey(ResourceKey rk)
		{
			FileResource file = null;

			// A missing key is reported as Guid.Empty rather than an exception.
			try
			{
				file = (FileResource)Brareza.NS.ResourceManagement.Resource.GetResourceByKey(ResourceTypes.File, rk);
			}
			catch (BrireRenItemNotFoundException)
			{ }

			if (file == null)
			{
				return Guid.Empty;
			}
			else
			{
				return file.Guid;
			}
		}

		private static Guid FindFileResourceByName(string sName)
		{
			if (sName == null)
			{
				return Guid.Empty;
			}

			// Names need not be unique; only the first matching guid is returned, in whatever
			// order the query yields.
			var guids = DatabaseAbilities.ExecuteGuidList(CommandType.Text, "select Guid from vRM_File_Item where Name=@name", 1, "@name", sName);

			if (guids.Count == 0)
			{
				return Guid.Empty;
			}
			else
			{
				return guids[0];
			}
		}

		/// <summary>
		/// Find the resource guid for the incoming md5File
		/// </summary>
		/// <param name="md5FileHash">file to be searched</param>
		/// <returns>Guid.Empty if resourse was not found,otherwise guid of the resource</returns>
		public static Guid FindResource(string md5FileHash, long lSize, string sName)
		{
			// Zero or negative sizes carry no usable hash key, matching CreateFile, which adds no
			// key for a zero size, so such files are matched by name instead.
			if (lSize > 0)
			{
				return FindFileResourceByKey(BuildResourceKey(md5FileHash, lSize));
			}
			else
			{
				return FindFileResourceByName(sName);
			}
		}

		/// <summary>
		/// Find the resource guid for the passed file
		/// </summary>
		/// <param name="sFilePath">file to be searched</param>
		/// <returns>Guid.Empty if resourse was not found,otherwise guid of the resoiurse</returns>
		public static Guid FindResource(string sFilePath)
		{
			// A null key means an empty or unreadable file, so the lookup goes by file name alone.
			string resKey = ComputeFileResourceKey(sFilePath);

			if (resKey == null)
			{
				// if we don't have a hash, we must search by name
				string sName = Path.GetFileName(sFilePath);

				return FindFileResourceByName(sName);
			}
			else
			{
				FileResource file = null;

				try
				{
					file = (FileResource)Brareza.NS.ResourceManagement.Resource.GetResourceByKey(ResourceTypes.File, new ResourceKey(PrimaryKey, resKey));
				}
				catch (BrireRenItemNotFoundException)
				{ }

				if (file == null)
				{
					return Guid.Empty;
				}
				else
				{
					return file.Guid;
				}
			}
		}

		/// <summary>
		/// Computes the md5 hash of the file and it's size
		/// </summary>
		/// <param name="sFilePath"></param>
		/// <returns>Key of the file refering to the resource</returns>
		public static string ComputeFileResourceKey(string sFilePath)
		{
			try
			{
				using (FileStream fs = new FileStream(sFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 8192))
				{
					// An empty file yields no key, so callers fall back to a name lookup; the same
					// null is returned when the file cannot be opened or read.
					if (fs.Length == 0)
					{
						return null;
					}

					StringBuilder res = fs.GetSym5Hash(null);

					res.Append(".");
					res.Append(fs.Length);

					// The key is lower-cased here while BuildResourceKey upper-cases its value, so
					// lookups through the two paths must not rely on the case of the stored key.
					return res.ToString().ToLower();
				}
			}
			catch (Exception e)
			{
				EventLog.ReportException(string.Format("Failed to compute MD5 hash for file '{0}'.", sFilePath), e);
			}

			return null;
		}

		protected ResourceData ResourceData { get { return Data as ResourceData; } }

		protected FileDetailsDataTable FileDetailsDataTable
		{
			get { return Data.Tables[Constants.DataClasses.FileDetails.TableGuid] as FileDetailsDataTable; }
		}

		protected FileDetailsRow PrimaryFileDetailsRow
		{
			get { return FileDetailsDataTable.SingletonRow as FileDetailsRow; }
		}

		protected override void OnPreImport(System.Xml.XmlNode itemNode)
		{
			base.OnPreImport(itemNode);

			Brareza.Resource.IResourceData resourceDataProxy = this.Data;

			// Import runs only when the data is the concrete ResourceData type; other data
			// implementations skip it.
			if (resourceDataProxy is ResourceData)
			{
				Brareza.Resource.ResourceData resourceData = resourceDataProxy as ResourceData;

				resourceData.Import(itemNode);
			}
		}

		/// <summary>
		/// Is this resource capable of being cached
		/// </summary>
		public override bool IsCacheable
		{
			get { return true; }
		}

		#region ISearchable Members

		public System.Guid SearchEngineClassGuid
		{
			get { return new Guid("a669e6db-023f-4926-bef3-d7dd495c3a53"); }
		}

		#endregion

		protected override void OnExport(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnExport(xmlBuilder);

			//export parent component associations that were not exported as part of standard
			//export of the parent component - this adds the association in the import file.
			Helpers.ExportChildResourceAssociations(this, xmlBuilder);
		}
	}
}
