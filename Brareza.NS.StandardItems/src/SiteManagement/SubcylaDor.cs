using System;
using System.Data;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Configuration;
using Brareza.Resource.StandardResources;
using Brareza.NS.Exceptions;
using Brareza.NS.ContextManagement;
using System.Net;
using System.Data.SqlClient;

namespace Brareza.NS.StandardItems.SiteManagement
{
	/// <summary>
	/// Only static members are used; the private constructor prevents creating instances.
	/// </summary>
	public class SubcylaDor 
	{
		/// <summary>
		/// constructor
		/// </summary>
		private SubcylaDor() 
		{
		} // end SubcylaDor()

		private static String CorrectSubnetMask(String mask)
		{
			if(mask == null || mask.StartsWith("0x") == false)
			{
				return mask;
			}

			try
			{
				UInt32 numMask = UInt32.Parse(mask.Substring("0x".Length), System.Globalization.NumberStyles.HexNumber);

				System.Text.StringBuilder sbNewMask = new System.Text.StringBuilder();

				uint[] part = new uint[4];
				for(int i = 0; i < 4; i++)		//least significant to most significant, so reverse them after this
				{
					// Takes the low byte first, so part[0] holds the last octet. The loop below
					// writes the octets in reverse order.
					part[i] = (numMask & 0xFF);
					numMask >>= 8;
				}

				//build string
				for(int i = 3; i >= 0; i--)
				{
					sbNewMask.Append(part[i].ToString());
					if(i != 0)
						sbNewMask.Append(".");
				}

				return sbNewMask.ToString();
			}
			catch(Exception)
			{
				return mask;			//return old on error
			}
		}//end CorrectSubnetMask
		
		/// <summary>
		/// Returns true only if at least one subnet creation was attempted without throwing. Errors
		/// are logged, not rethrown.
		/// </summary>
		public static bool UpdateSubnetResources() 
		{
            //track whether or not any changes were made
            bool successful = false;
            
			try
			{
                using(DatabaseContext dbContext = DatabaseContext.GetContext()) 
                {
                    //find any subnet resources that have an invalid mask
                    IDbCommand cmd = dbContext.CreateCommand(
						@"
						SELECT [_ResourceGuid] 
						FROM Inv_Subnet subnet
							INNER JOIN vRM_Subnet_Item vsubnet 
							ON subnet.[_ResourceGuid] = vsubnet.[Guid]
						WHERE subnet.[Subnet Mask] like '0x%' AND vsubnet.ProductUninstalled=0");

                    GuidCollection invalidSubnetGuids = new GuidCollection();
                    using (IDataReader reader = cmd.ExecuteReader()) 
                    {
                        while(reader.Read())
                        {
                            invalidSubnetGuids.Add(reader.GetGuid(0));
                        }
                    }

                    //remove the subnet resources with an invalid mask
                    for(int i = 0; i < invalidSubnetGuids.Count; i++)
                    {
                        // Each delete is wrapped separately so that one failure does not stop the
                        // other removals.
                        try
                        {
                            Item.DeleteItem(invalidSubnetGuids[i]);
                        }
                        catch(Exception ex)
                        {
                            EventLog.ReportException(
                                String.Format("Unable to remove a subnet resource with invalid mask. Guid({0})", invalidSubnetGuids[i]), 
                                ex);
                        }
                    }


                    //Any duplicate subnet\mask would belong to the same resource.  There is a unique index on subnet mask so dups are not possible.
                    //Any new subnet\mask should be associated to its own new resource

                    string subnetCheckSql = @"
						SELECT DISTINCT tcpip.[Subnet], tcpip.[Subnet Mask] FROM Inv_BrireRen_AC_TCPIP tcpip
						LEFT OUTER JOIN (
							SELECT * FROM Inv_Subnet subnet
							INNER JOIN vResourceItem vsubnet ON subnet.[_ResourceGuid] = vsubnet.[Guid]
						) subnet ON (tcpip.[Subnet] = subnet.[Subnet] AND tcpip.[Subnet Mask] = subnet.[Subnet Mask])
						WHERE subnet.[_ResourceGuid] IS NULL and tcpip.[Subnet Mask] <> '255.255.255.255'";

					// The casts assume the context is SQL Server.
					SqlCommand subnetCheckCmd = (SqlCommand) dbContext.CreateCommand(subnetCheckSql);
					SqlDataAdapter subnetCheckAdapter = (SqlDataAdapter) dbContext.CreateDataAdapter(subnetCheckCmd);
					DataTable subnetCheckTable = new DataTable();
					subnetCheckAdapter.Fill(subnetCheckTable);
					
					// The creation loop runs at lowered priority. Priority is restored after the
					// loop, but not if the outer try catches.
					System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;

					string currentSubnet = String.Empty, currentMask = String.Empty;
					// A failure on one row is logged and the loop goes on with the next row.
					foreach(DataRow row in subnetCheckTable.Rows)
					{
						try
						{
							currentSubnet = (!Convert.IsDBNull(row["Subnet"])) ? (string)row["Subnet"] : String.Empty;
							currentMask = (!Convert.IsDBNull(row["Subnet Mask"])) ? (string)row["Subnet Mask"] : String.Empty;

							if(currentSubnet != String.Empty && currentMask != String.Empty)
							{
							    
								// Hex masks from inventory are converted before parsing, because
								// IPAddress.Parse and FormatSubnet expect dotted notation.
								currentMask = CorrectSubnetMask(currentMask);
								    
								string subnetAsString = FormatSubnet(currentSubnet, currentMask);

						    	//if subnet is /32 or /0, don't create a subnet resource
								if(! (subnetAsString.EndsWith("/32") || subnetAsString.EndsWith("/0")))
								{

									int maskSize = SubnetResource.CountMaskBits(IPAddress.Parse(currentMask));

									CreateSubnetWithDeadlockRetry(currentSubnet, maskSize);

									successful = true;
								}
							}
						}
						catch(Exception ex)
						{
							// Primary-key violations are not logged; they mean the subnet already
							// exists, for example when it was created concurrently.
							if( (!(ex.InnerException is PrimaryKeyViolationException)) && (!(ex is PrimaryKeyViolationException)) )
							{
								EventLog.ReportError(
									String.Format("Unable to create a subnet resource (Subnet: {0}, Mask: {1}, Exception: {2})", currentSubnet, currentMask, ex.Message),
									"AddressSubnetUpdate::UpdateSubnetResources");
							}
						}
					}

					System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;
                }
			}
			catch(Exception ex)
			{
				EventLog.ReportError(
					String.Format("Unable to update the subnet resources (Exception: {0})", ex.ToString()),
					"AddressSubnetUpdate::UpdateSubnetResources");		
			}

            return successful;
		} // end UpdateSubnetResources()

		/// <summary>
		/// Create Subnet With Deadlock Retry
		/// </summary>
		private static void CreateSubnetWithDeadlockRetry(string subnet, int maskSize) 
		{	
			// Retries the creation up to Core.DBDeadlockMaxRetries times, logging a warning on
			// each deadlock.
			DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, delegate(Brareza.Database.IDatabaseContext context)
			{
				SubnetResource.CreateSubnet(SubnetResource.ApplyMask(IPAddress.Parse(subnet), maskSize), maskSize);
			},
			delegate(Brareza.Database.DeadlockRetryArgs retryArgs)
			{
				string message = String.Format("Deadlock encountered during SubcylaDor.SaveResource. This is normal on systems with heavy loads. (Subnet: {0}, MaskSize: {1}, Retry Count: {2}. ", subnet, maskSize, retryArgs.RetryCount);
				EventLog.ReportException(EventLog.SEVERITY_WARNING, message, retryArgs.Exception);
			});

		} //end CreateSubnetWithDeadlockRetry();
		
		/// <summary>
		/// FormatSubnet()
		/// </summary>
		static string FormatSubnet(string subnet, string mask)
		{
			string retStr = string.Empty;

			try
			{
				IPAddress subIP = IPAddress.Parse(subnet);
				IPAddress subMask = IPAddress.Parse(mask);
				string [] arrMask = subMask.ToString().Split('.');
				int i = 0;

				if(arrMask.Length == 4)
				{
					for( i = 0; i < 4; i++)
					{
						// Finds the first octet below 255. If none is found, i ends at 4 and the
						// prefix is /32.
						if(int.Parse(arrMask[i]) < 255)
							break;
					}

					if(i <= 3)
					{
						int bits = i * 8;
						byte val = System.Convert.ToByte(arrMask[i]);

						while(val != 0)
						{
							val <<= 1;
							bits++;
						}

						retStr = string.Format("{0}/{1}", subIP.ToString(), System.Convert.ToString(bits));	
					}
					else
					{
						retStr = string.Format("{0}/32", subIP.ToString());	
					}
				}
			}
			catch
			{
				retStr = string.Empty;
			}


			return retStr;

		}	//end FormatSubnet()

	} // end SubcylaDor class
} // end namespace
