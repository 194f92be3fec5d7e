using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Text;
using System.Resources;
using Brareza.NS;
using Brareza.Common.Collections;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.Resource;
using Brareza.Resource.Constants;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using System.Net;
using System.Net.Sockets;

namespace Brareza.Resource.StandardResources
{
	/// <summary>
	/// Represents an IPv4 subnet on the network.
	/// </summary>
	[Guid("9B9FF898-44D5-482e-8B9E-3F9997BD880E")]
	[Serializable]
	public class SubnetResource : ResourceItem 
	{
		/// <summary>
		/// Gets the guid for the built-in Subnet ResourceType.
		/// </summary>
		public static Guid SubnetResourceTypeGuid { get { return new Guid("597AB6B8-1057-4a7d-B6F1-2665F07987CC"); } }

		/// <summary>
		/// The same icon is shown for every node state.
		/// </summary>
		public const string SubnetTreeNodeImage								= "/Brareza/images/icn20Subnet.gif";

		/// <summary>
		/// Gets the resource type guid for this object, which is SubnetResourceTypeGuid for
		/// all subnets. Sets always throw an exception.
		/// </summary>
		public override Guid ResourceTypeGuid
		{ 
			get { return SubnetResourceTypeGuid; }
			set	 
			{ 
				// Setting the same GUID is allowed so generic code that assigns the type still
				// works; any other value throws.
				if (value != SubnetResourceTypeGuid) throw new BrireRenException("Resource type guid can not be set in Subnet instance"); 
			}
		}

		/// <summary>
		/// Validates whether the specified IP subnet and mask are in the correct format.
		/// </summary>
		/// <param name="subnetIP">An IPAddress representing the IP of the subnet</param>
		static public bool ValidateSubnetIPAndMask(IPAddress subnetIP, int maskSize)
		{
			if (subnetIP == null) return false;
			// The mask is limited to the address width in bits: 0 to 32 for IPv4, 0 to 128 for
			// IPv6.
			if (maskSize < 0 || maskSize > ((subnetIP.GetAddressBytes().Length)<<3)) return false;
			if (!subnetIP.Equals(ApplyMask(subnetIP, maskSize))) return false;

			return true;
		}

		/// <summary>
		/// Creates a new IPv4 SubnetResource with the specified subnet address and mask size.
		/// </summary>
		static public SubnetResource CreateSubnet(IPAddress subnetIP, int maskSize)
		{
			if (subnetIP == null) throw new ArgumentNullException("subnetIP");
			if (maskSize < 0 || maskSize > ((subnetIP.GetAddressBytes().Length) << 3)) 
				throw new ArgumentOutOfRangeException("Mask size must be in the range 0 to the number of bits in the subnet ip address, inclusively.");

			if (!subnetIP.Equals(ApplyMask(subnetIP, maskSize))) 
				throw new ArgumentException("Specified subnet IP has not been correctly masked.");

			string subnetName = subnetIP.ToString() + "/" + maskSize.ToString();

			// A transactional context covers the create and the save, so a failure rolls both
			// back.
			using (DatabaseContext dcx = DatabaseContext.GetContext(true))
			{
				SubnetResource newSubnet;
				try
				{
					newSubnet = Item.CreateInstance<SubnetResource>();
					newSubnet.PrimaryKey = new ResourceKey("name", subnetName.ToUpper());
					newSubnet.Create(Brareza.NS.Configuration.Core.ProductGuid);
					
					if (subnetIP.AddressFamily == AddressFamily.InterNetwork)
					{
						// Subnet specific data
						ResourceDataTable rdt				= newSubnet.Data.Tables[GeneralConstants.constInvSubnetTable];
						// A row is added only if the new item has none yet, which avoids a
						// duplicate subnet row.
						if (rdt.Rows.Count == 0)
						{
							DataRow row						= rdt.NewRow();
							row[GeneralConstants.colInvSubnet]		= subnetIP.ToString();
							row[GeneralConstants.colInvSubnetMask]	= CreateIPv4MaskFromMaskSize(maskSize);
							rdt.Rows.Add(row);
						}
					}
					else
					{
						// Thrown inside the try, so the created item is rolled back.
						throw new BrireRenException("Only IPv4 subnets are currently supported.");
					}

					newSubnet.Name = subnetName;
					newSubnet.Save();
					dcx.Commit();
				}
				catch
				{
					dcx.Rollback();
					throw;	// rethrow
				}
				return newSubnet;
			}
		}

		/// <summary>
		/// Validates whether a subnet mask (as an IPAddress object), such as 255.255.255.0, is in valid form.
		/// </summary>
		static public bool ValidateMaskInAddressForm(IPAddress subnetMaskAddr)
		{
			if (subnetMaskAddr == null) return false;

			byte[] maskAsBytes	= subnetMaskAddr.GetAddressBytes();
			bool seenNonZero	= false;

			for (int i = maskAsBytes.Length-1; i >= 0; i--)
			{
				if (!seenNonZero && maskAsBytes[i] == 0) continue;	// find first non-zero entry from right to left
				if (!seenNonZero)
				{
					seenNonZero = true;
					bool foundMatch = false;
					for (int j = 0; j < 8; j++)
					{
						if (maskAsBytes[i] == (byte)(0xFF << j))
						{
							foundMatch = true;
							break;
						}
					}
					if (!foundMatch) return false;
					continue;
				}

				if (maskAsBytes[i] != 0xFF) return false;
			}

			return true;
		}

		/// <summary>
		/// Counts the bits in subnet mask.
		/// </summary>
		/// <param name="subnetMaskAsAddr">The subnet mask as an address. (e.g. 255.255.255.0)</param>
		/// <returns>The number of bits that are turned on in the subnet mask.</returns>
		static public int CountMaskBits(IPAddress subnetMaskAsAddr)
		{
			if (subnetMaskAsAddr == null) throw new ArgumentNullException("subnetMaskAsAddr");
			if (!ValidateMaskInAddressForm(subnetMaskAsAddr)) 
				throw new ArgumentException("The specified subnet mask is not valid.");

			byte[] subnetMaskBytes	= subnetMaskAsAddr.GetAddressBytes();
			int retVal			= 0;
			for (int i = 0; i < subnetMaskBytes.Length; i++)
			{
				if (subnetMaskBytes[i] == 0xFF) { retVal += 8; continue; }
				for (int j = 7; j >= 0; j--)
				{
					if ((subnetMaskBytes[i] & (1 << j)) != 0) retVal++;
					else break;
				}
				break;
			}
			return retVal;
		}

		/// <summary>
		/// Applies the specified mask size to the IP address given and returns the result.
		/// </summary>
		static public IPAddress ApplyMask(IPAddress baseAddress, int maskSize)
		{
			if (baseAddress == null) throw new ArgumentNullException("baseAddress");
			byte[] baseAddressAsBytes = baseAddress.GetAddressBytes();
			if (maskSize < 0 || maskSize > (baseAddressAsBytes.Length << 3))
				throw new ArgumentOutOfRangeException("Mask size must be in the range 0 to the number of bits in the ip address, inclusively.");

			// For example, maskSize 20 gives byte 2 and remainder 4, so byte 2 is ANDed with 0xF0
			// and later bytes become zero.
			int byteMask		= maskSize >> 3;
			int maskRemainder	= maskSize & 0x7;

			// When maskSize equals the full width nothing is cleared. A remainder of 0 shifts by
			// 8, and the byte cast then clears the whole byte.
			if (byteMask < baseAddressAsBytes.Length)
			{
				baseAddressAsBytes[byteMask] &= (byte)(0xFF << (8-maskRemainder));
				for (int i = byteMask+1; i < baseAddressAsBytes.Length; i++) baseAddressAsBytes[i] = 0;
			}
			return new IPAddress(baseAddressAsBytes);
		}

		static private string CreateIPv4MaskFromMaskSize(int maskSize)
		{
			if (maskSize > 32 || maskSize < 0) 
				throw new ArgumentOutOfRangeException("Valid IPv4 subnet mask sizes are from 0 to 32 inclusive.");

			StringBuilder builder	= new StringBuilder();
			// Each octet uses up 8 bits of the size, e.g. 20 gives 255.255.240.0.
			for( int i = 0; i < 4; i++ )
			{
				if (i > 0) builder.Append(".");
				if      (maskSize >= 8) builder.Append("255");
				else if (maskSize >  0) 
				{
					builder.Append(((byte)(0xFF << (8-maskSize))).ToString());
				} 
				else builder.Append("0");
				maskSize -= 8;
			}
			return builder.ToString();
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return SubnetTreeNodeImage;
		}

		public Guid GetSiteAssignment()
		{
			return SiteSubnetRelationCache.GetSiteAssignmentForSubnet(this.Guid);
		}

		/// <summary>
		/// Gets the BaseIP of the subnet (e.g. 192.168.0.0)
		/// </summary>
		public IPAddress SubnetIP
		{
			get
			{
				// Depends on Name keeping the "ip/size" form set in CreateSubnet; a renamed item
				// throws here.
				return IPAddress.Parse(this.Name.Split('/')[0]);
			}
		}

		/// <summary>
		/// Gets the Subnet Mask Size, i.e. the number of binary network significant
		/// bits that are configured for this subnet. (e.g. if the subnet is 10.0.0/255.255.0.0 then
		/// this would return 16.
		/// </summary>
		public int SubnetMaskSize
		{
			get
			{
				return int.Parse(this.Name.Split('/')[1]);
			}
		}

		#region Overrides of Item

		/// <summary>
		/// Raises the <see cref="E:SaveCommit"/> event.
		/// </summary>
		protected override void OnSaveCommit()
		{
			base.OnSaveCommit();

			// The extra site links are cleaned up before the cache is cleared, so the cache is
			// rebuilt from the corrected links.
			FixupMultipleSites();
			SiteSubnetRelationCache.Invalidate();
		}

		protected override void OnDeleteCommit()
		{
			base.OnDeleteCommit();
			SiteSubnetRelationCache.Invalidate();
		}


		#endregion

		#region Private Methods

		/// <summary>
		/// In the community release, the UI only allows association of a subnet with a single site. However, prior to the subnet features
		/// being completely added to Brareza 6 (i.e. this fix), it was possible to assign across multiple sites either by step by step building
		/// up the instance through the API, or by configuring it through the Brareza Screening/Business Rules UI and importing, for example using
		/// the Saved Scans Agent. 
		/// 
		/// This code block is simply a fixup of this to insure that whenever the subnet is saved, the last site association wins (the site association
		/// so far in creation time order). This means that unsaved actions reverted, even if other sites were previously assigned are undone. The
		/// reasoning behind the idea of the last assigned site "winning" is that if the user has saved afterwards, then they've basically overruled
		/// what was done previously, so this should be respected. This is also how the SubnetSiteBRDAI.cs (As of this writing) behave through the UI.
		/// </summary>
		private void FixupMultipleSites()
		{
			using (DatabaseContext dbc = DatabaseContext.GetContext())
			{
				IDbCommand dbCmd	= dbc.CreateCommand();
				dbCmd.CommandText	= 
@"					SELECT ParentResourceGuid [SiteGuid]
					FROM ResourceAssociation site2subnet 
                    WHERE site2subnet.ChildResourceGuid = @SubnetGuid
                    order by CreatedDate DESC";
				dbc.AddParameter(dbCmd, "@SubnetGuid", SqlDbType.UniqueIdentifier).Value = this.Guid;
				Guid siteGuid		= Guid.Empty;
				bool affectedStuff	= false;
				using (IDataReader rdr = dbCmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						// The reader stops at the second row; one second row is enough to know
						// that duplicate links exist.
						if (siteGuid == Guid.Empty) 
						{
							siteGuid = rdr.GetGuid(0);
							continue;
						}
						affectedStuff	= true;
						break;
					}
				}
				if (affectedStuff)
				{
					//Forcing De-Associations for all but the first site.
					IItem site			= Brareza.NS.ItemManagement.Item.GetItem(siteGuid, ItemLoadFlags.IgnoreSecurity);
					if (site != null)
					{
						// Removing and re-adding the subnet on the kept site, with a save after
						// each step, appears to be how the other sites are dropped. This follows
						// from the comment above; it cannot be seen in the code shown.
						SiteResource sr	= site as SiteResource;
						sr.RemoveSubnet(this.Guid);
						sr.Save();
						sr.AddSubnet(this.Guid);
						sr.Save();
					}
				}

			}
		}
		#endregion
		/// <summary>
		/// Overrides the default caching behavior specifying true, indicating that although SubnetResourcesTypes are not
		/// in theory cacheable, there is a good possibility that a cache request is required for AddressContainmentRels to 
		/// be fast, and as such, the infrastructure to add them to the cache should do so by default.
		/// </summary>
		public override bool IsCacheable
		{
			get
			{
				return true;
			}
		}

	}
}
