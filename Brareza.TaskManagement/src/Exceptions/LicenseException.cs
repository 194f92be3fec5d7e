/*
 * Builds the user-facing message for a license failure from the computer, product and task GUIDs
 * it carries. The Message property rebuilds the text on every read. Each GUID is resolved to a
 * name through Item.GetItem, and the names fill the licensingException resource string.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;

namespace Brareza.TaskManagement.Exceptions
{
	public class LicenseException : LicenseInvalidException, Brareza.TaskManagement.UI.Exceptions.IUIValidationException
	{
		private List<Guid> m_computerCollection = new List<Guid>();
		public List<Guid> ComputerCollection
		{
			get
			{
				return m_computerCollection;
			}
			set
			{
				m_computerCollection = value;
			}
		}

		private Guid m_productGuid = Guid.Empty;
		public Guid ProductGuid
		{
			get
			{
				return m_productGuid;
			}
			set
			{
				m_productGuid = value;
			}
		}

		private Guid m_taskGuid = Guid.Empty;
		public Guid TaskGuid
		{
			get
			{
				return m_taskGuid;
			}
			set
			{
				m_taskGuid = value;
			}
		}

		public LicenseException()
		{
		}

		public override string Message
		{
			get
			{
				return BuildMessage();
			}
		}

		public LicenseException(List<Guid> computerCollection, Guid productGuid, Guid taskGuid)
		{
			m_computerCollection = computerCollection;
			m_productGuid = productGuid;
			m_taskGuid = taskGuid;
		}


		private string BuildMessage()
		{
			string computerList = string.Empty;
			// The upper bound caps the list at four names. With 6 computers, i runs 0..3; with 2
			// computers, i runs 0..1. With none, the loop does not run at all.
			for (int i = 0; i <= (m_computerCollection.Count >= 4 ? 3 : m_computerCollection.Count - 1); i++)
			{
				computerList += string.Format("{0}\r\n", Item.GetItem(m_computerCollection[i]).Name);
			}
			if (m_computerCollection.Count > 4)
			{
				// Past four computers, the last line break is cut off and "..." is appended. With
				// exactly four, the trailing "\r\n" stays.
				computerList = computerList.Substring(0, computerList.LastIndexOf("\r\n")) + "...";
			}

			// Any empty GUID, or an empty computer list, is shown with the "unknown" resource text
			// instead of a looked-up name.
			return string.Format(Resources.GetString("licensingException"),
				m_productGuid != Guid.Empty ? Item.GetItem(m_productGuid).Name : Resources.GetString("unknown"),
				m_taskGuid != Guid.Empty ? Item.GetItem(m_taskGuid).Name : Resources.GetString("unknown"),
				m_computerCollection.Count > 0 ? computerList : Resources.GetString("unknown")
				);
		}
	}	// end of	LicenseException
}	// end of	Brareza.TaskManagement.Exceptions
