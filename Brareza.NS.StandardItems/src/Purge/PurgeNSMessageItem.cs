/*
 * Schedulable item whose OnSchedule override has an empty body, so a scheduled run performs no
 * work.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Web;

using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.Purge
{
	[Serializable]
	[Guid("882605FA-6829-40da-AC7B-15C4024D62C1")]
	public class PurgeNSMessageItem : Item, IItemScheduling
	{
		#region IItemScheduling
		public override void OnSchedule(string identifier)
		{
		}
		#endregion

	}
}
