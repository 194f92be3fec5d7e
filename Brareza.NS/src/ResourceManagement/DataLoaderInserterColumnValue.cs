/*
 * Kind of column value: an actual value, DBNull, or the database default.
 */
using System;

namespace Brareza.NS.ResourceManagement
{
	public enum DataLoaderInserterColumnValue
	{
		Value = 0,
		DBNull = 1,
		DBDefault = 2
	}
}
