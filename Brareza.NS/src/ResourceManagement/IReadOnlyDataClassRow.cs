/*
 * Read-only row view: the resource Guid, the row action, an ignore flag, and values looked up by
 * column name.
 */
using System;

namespace Brareza.NS.ResourceManagement
{
    internal interface IReadOnlyDataClassRow
    {
		Guid ResourceGuid { get; }

        DataClassRow.Action RowAction { get; }

        bool IgnoreRow { get; }

        string GetValue(string columnName);
    }
}
