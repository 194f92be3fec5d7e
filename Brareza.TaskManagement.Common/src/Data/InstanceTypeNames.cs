/*
 * These are the instance type strings; IsExpiredClientInstance matches "Server"
 * case-insensitively.
 */
namespace Brareza.TaskManagement.Common.Data
{
	static class InstanceTypeNames
	{
	  public static readonly string Server = "Server";

	  public static readonly string Client = "Client";
	}
}
