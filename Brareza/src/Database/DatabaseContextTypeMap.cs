/*
 * Provides one shared lookup from ADO.NET DbType values to SQL Server SqlDbType values, built once
 * in a static field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brareza;

namespace Brareza.Database
{
    /// <summary>
    /// Maps DbTypes to SqlDbType values
    /// </summary>
    public class DatabaseContextTypeMap : Dictionary<DbType, SqlDbType>
    {
        /// <summary>
        /// The readonly modifier fixes only the reference: entries can still be added or removed
        /// through the Dictionary methods, and every user of Instance sees the change. The map is
        /// not one-to-one, since Date, DateTime and Time all become DateTime, and signed and
        /// unsigned integers of the same width share one SqlDbType (Int32 and UInt32 both become
        /// Int). So a SqlDbType cannot be mapped back to a single DbType. A DbType without an
        /// entry, such as DateTime2 or Xml, makes the indexer throw KeyNotFoundException;
        /// TryGetValue handles that case without throwing.
        /// </summary>
        public static readonly DatabaseContextTypeMap Instance = new DatabaseContextTypeMap
                                                                     {
                                                                         { DbType.AnsiString, SqlDbType.VarChar},
                                                                         { DbType.AnsiStringFixedLength,SqlDbType.Char},
                                                                         { DbType.Binary,SqlDbType.VarBinary},
                                                                         { DbType.Boolean,SqlDbType.Bit},
                                                                         { DbType.Byte,SqlDbType.TinyInt},
                                                                         { DbType.Currency,SqlDbType.Money},
                                                                         { DbType.Date,SqlDbType.DateTime},
                                                                         { DbType.DateTime,SqlDbType.DateTime},
                                                                         { DbType.Decimal,SqlDbType.Decimal},
                                                                         { DbType.Double,SqlDbType.Float},
                                                                         { DbType.Guid,SqlDbType.UniqueIdentifier},
                                                                         { DbType.Int16,SqlDbType.SmallInt},
                                                                         { DbType.Int32,SqlDbType.Int},
                                                                         { DbType.Int64,SqlDbType.BigInt},
                                                                         { DbType.Object,SqlDbType.Variant},
                                                                         { DbType.SByte,SqlDbType.TinyInt},
                                                                         { DbType.Single,SqlDbType.Real},
                                                                         { DbType.String,SqlDbType.NVarChar},
                                                                         { DbType.StringFixedLength,SqlDbType.NChar},
                                                                         { DbType.Time,SqlDbType.DateTime},
                                                                         { DbType.UInt16,SqlDbType.SmallInt},
                                                                         { DbType.UInt32,SqlDbType.Int},
                                                                         { DbType.UInt64,SqlDbType.BigInt},
                                                                         { DbType.VarNumeric,SqlDbType.VarBinary},
                                                                     };
    }
}
