/*
 * Holds agent push status rows whose fields are bound to result columns by position, plus a map
 * that stores each row under its Guid, or under a key from AgentPushDataWindowsView.GetKey when
 * the Guid is empty.
 */
using System;
using Brareza.Common.Collections.Generic;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.AgentManagement.ClientPushInstall
{
	public class AgentPushStatusMap<T> : NullableDictionary<Guid, AgentPushDataStatusRow> where T : AgentPushDataStatusRow
	{
		public AgentPushStatusMap()
			: base(5)
		{ }

		public void Add(T value)
		{
			// An empty Guid cannot identify a row, so those rows take the GetKey value instead;
			// assignment through the indexer means a row with an existing key replaces the stored
			// row.
			if (value.Guid != Guid.Empty)
			{
				base[value.Guid] = value;
			}
			else
			{
				base[AgentPushDataWindowsView.GetKey(value)] = value;
			}
		}
	}

	public class AgentPushDataStatusRow
	{
		[ColumnNumber(0)]
		public Guid Guid;

		[ColumnNumber(1)]
		public String Name;

		[ColumnNumber(2)]
		public String Domain;

		[ColumnNumber(3), StringIntern]
		public String OSName;

		[ColumnNumber(4)]
		public String OSVersion;

		[ColumnNumber(5)]
		public String IPAddress;

		[ColumnNumber(6), StringIntern]
		public String Action;

		[ColumnNumber(7), StringIntern]
		public String Status;

		[ColumnNumber(8)]
		public String PushErrorMsg;

		[ColumnNumber(9)]
		public DateTime? PushDate;

		[ColumnNumber(10)]
		public DateTime? EventTime;

		[ColumnNumber(11)]
		public int? PushHRESULT;

		[ColumnNumber(12)]
		public byte State;

		[ColumnNumber(13)]
		public Guid Key;
	}
}
