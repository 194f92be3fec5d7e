/*
 * Defines an exception that carries the name of the data class that failed validation next to the
 * usual message.
 */
using System;
using System.Data;
using System.Data.Common;

using Brareza.Resource;
using Brareza.Common;
using Brareza.DataSource;
using Brareza.NS;

using DataException = Brareza.Resource.Exceptions.DataException;

namespace Brareza.ResourcePlatform.UI.Controls.Exceptions
{
	/// <summary>
	/// Exception for data class upgrades
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("1DEA1E29-B4B7-4746-B106-4205309E7584")]
	public class DataClassValidationException: Exception
	{
		string m_dataClassName;

		public string DataClassName
		{
			get{return m_dataClassName;}
		}

		/// <summary>
		/// The name is stored exactly as passed, null included, and can only be read back through
		/// DataClassName.
		/// </summary>
		public DataClassValidationException(string dataClassName, string message): base(message)
		{
			m_dataClassName = dataClassName;
		}
	}

}
