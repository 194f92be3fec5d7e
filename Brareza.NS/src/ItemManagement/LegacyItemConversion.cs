/*
 * Keeps a set of static entry points for converting legacy 5_5 items, and each of them throws
 * NotSupportedException at once without reading its arguments. The Obsolete attributes omit the
 * error flag, so callers still compile with a warning and fail only when the call runs. No member
 * returns a value or touches the database, XML or security types imported above.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Xml;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.ResourceManagement.DataAccessLayer;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using Brareza.NS.Security;
using Brareza.NS.Logging;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Summary description for LegacyItemConversion.
	/// </summary>
	[Obsolete("5_5 items are no longer supported.")]
	public class LegacyItemConversion
	{
		/// <summary>
		/// solutionGuid is never read, so the call fails the same way for any value, Guid.Empty
		/// included.
		/// </summary>
		[Obsolete("5_5 items are no longer supported.  This code has been changed to throw an error.")]
		static public void ImportLegacySolution(Guid solutionGuid)
		{
			throw new NotSupportedException("5_5 items are not supported.");
		}

		[Obsolete("5_5 items are no longer supported.  This code has been changed to throw an error.")]
		static public IItem ConvertNS5Item(XmlNode itemNode)
		{
			throw new NotSupportedException("5_5 items are not supported.");
		}

		/// <summary>
		/// This overload fails exactly like the one above. Neither itemNode nor classGuid is
		/// examined, so null input raises NotSupportedException rather than ArgumentNullException.
		/// </summary>
		[Obsolete("5_5 items are no longer supported.  This code has been changed to throw an error.")]
		static public IItem ConvertNS5Item(XmlNode itemNode, Guid classGuid)
		{
			throw new NotSupportedException("5_5 items are not supported.");
		}

		[Obsolete("5_5 items are no longer supported.  This code has been changed to throw an error.")]
		static public void ImportExistingNS5ProductItems(Guid guidSolution)
		{
			throw new NotSupportedException("5_5 items are not supported.");
		}

		/// <summary>
		/// Protected static members remain callable from derived classes, which receive the same
		/// exception.
		/// </summary>
		[Obsolete("5_5 items are no longer supported.  This code has been changed to throw an error.")]
		static protected Guid GetClassImplementation(Guid itemGuid, Guid templateGuid, Guid productGuid, string typeName)
		{
			throw new NotSupportedException("5_5 items are not supported.");
		}

		[Obsolete("5_5 items are no longer supported.  This code has been changed to throw an error.")]
		static protected SortedList GetLegacyItemTables()
		{
			throw new NotSupportedException("5_5 items are not supported.");
		}

		[Obsolete("5_5 items are no longer supported.  This code has been changed to throw an error.")]
		static protected string PersistLegacyItemXml(XmlNode itemNode, Guid productGuid, Guid solutionGroupGuid, string solutionGroupName)
		{
			throw new NotSupportedException("5_5 items are not supported.");
		}

		[Obsolete("5_5 items are no longer supported.  This code has been changed to throw an error.")]
		static protected void MoveConvertedItemToFolder(IItem objItem, Guid productGuid, Guid typeGuid, Guid solutionGroupGuid, string solutionGroupName)
		{
			throw new NotSupportedException("5_5 items are not supported.");
		}

		/// <summary>
		/// Although the signature returns a Guid, the method yields no value at all, so callers
		/// must expect the exception.
		/// </summary>
		[Obsolete("5_5 items are no longer supported.  This code has been changed to throw an error.")]
		static public Guid GetSolutionFromSolutionGroup(Guid solutionGroup)
		{
			throw new NotSupportedException("5_5 items are not supported.");
		}
	}
}
