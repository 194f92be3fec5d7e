/*
 * Adds an IsString test on DbType that is true for the four string kinds, fixed-length and ANSI
 * included.
 */
using System;
using System.Data;

namespace Brareza.Database
{
    internal static class DalTypeExtensions
    {
        public static bool IsString(this DbType dbt)
        {
            return dbt == DbType.String ||
                   dbt == DbType.StringFixedLength ||
                   dbt == DbType.AnsiString ||
                   dbt == DbType.AnsiStringFixedLength;
        }
    }
}
