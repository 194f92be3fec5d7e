/*
 * Describes one parameter of a data-access method and maps its CLR type to a DbType, a T-SQL type
 * name and a SqlDbType with a sample value. The static constructor fills three shared tables
 * through AddTypeMapping before any instance exists. The instance constructors, TsqlParamType and
 * ToSqlParameter all read from those tables. A Parameter is built either from a reflected
 * ParameterInfo, which also reads its attributes and batch combiner, or directly from a name and
 * type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Brareza.Database.DataAccessLayer
{
    public class Parameter
    {
        public bool IsNullable = false;
        public bool IsByRef = false;
        public bool IsText = false;
        public bool IsNText = false;
        public bool IsVarBinary = false;

        public Parameter() { }

        private string typename = null;
        public Parameter(ParameterInfo paramInfo)
        {
            Name = paramInfo.Name;
            // Out and ref parameters have a by-ref type such as Int32&, so the element type is
            // stored instead; for example, ref int gives int.
            Type = (paramInfo.IsOut || paramInfo.ParameterType.IsByRef) ? paramInfo.ParameterType.GetElementType() : paramInfo.ParameterType;
            TypeName = DataAccessLayerGenerator.GetTypeName(Type);
            // Mapped types use the table. Enums fall back to their underlying type, so an enum
            // backed by byte becomes DbType.Byte. Anything else is treated as String.
            if (DbTypeMap.ContainsKey(Type))
                DbType = DbTypeMap[Type];
            else if (Type.IsEnum)
            {
                Type underlyingType = Enum.GetUnderlyingType(Type);
                if (DbTypeMap.ContainsKey(underlyingType))
                    DbType = DbTypeMap[underlyingType];
                else
                    DbType = DbType.String;
            }
            else
                DbType = DbType.String;

            IsOutput = paramInfo.IsOut;
            IsByRef = paramInfo.ParameterType.IsByRef;
            object[] dbTypes = paramInfo.GetCustomAttributes(typeof(Attributes.TextAttribute), false);
            // Each flag is set only when exactly one matching attribute is present; the text flags
            // also need a String DbType, and VarBinary needs byte[].
            IsText = dbTypes != null && dbTypes.Length == 1 && DbType == DbType.String;
            dbTypes = paramInfo.GetCustomAttributes(typeof(Attributes.NTextAttribute), false);
            IsNText = dbTypes != null && dbTypes.Length == 1 && DbType == DbType.String;
            dbTypes = paramInfo.GetCustomAttributes(typeof(Attributes.VarBinaryAttribute), false);
            IsVarBinary = dbTypes != null && dbTypes.Length == 1 && Type == typeof(byte[]);
            BatchCombinerType = Attributes.BatchCombinerAttribute.GetBatchCombinerType(paramInfo);
        }

        public bool IsTypeNullable 
        { 
            get
            {
                return DataAccessLayerGenerator.IsNullable(Type);
            }
        }

        public Parameter(String name, Type type)
        {
            Name = name;
            Type = type;
            // Unlike the reflection constructor, this has no fallback: an unmapped type, including
            // an enum, throws KeyNotFoundException.
            DbType = DbTypeMap[type];
            IsOutput = false;
        }

        public bool IsOutput;

        public string Name;

        public Type Type;

        public Type BatchCombinerType;

        public Type EnclosedType
        {
            // Only meaningful for generic types; for a non-generic Type the index throws.
            get { return Type.GetGenericArguments()[0]; }
        }

        [SuppressMessage("Microsoft.Usage", "CA2211", Justification = "Breaking change to fix.")]
        public static Dictionary<Type, DbType> DbTypeMap = null;

        [SuppressMessage("Microsoft.Usage", "CA2211", Justification = "Breaking change to fix.")]
        public static Dictionary<Type, string> TsqlTypeMap = null;

        public DbType DbType;

        public string TsqlParamType
        {
            // Throws KeyNotFoundException for unmapped types such as enums, even though the
            // reflection constructor gave them a DbType.
            get { return TsqlTypeMap[Type]; }
        }

        public int Size;
        [SuppressMessage("Microsoft.Usage", "CA1801", Justification = "Breaking change to fix.")]
        public SqlParameter ToSqlParameter(bool populateWithRandomData)
        {
            SqlParameter param = new SqlParameter();
            // The value is the sample registered for this DbType, not a caller value; for example,
            // an Int32 parameter gets 1.
            SqlDbTypeWithValue sqlDbTypeWithValue = m_dbTypeToSqldbTypeWithValue[DbType];
            param.ParameterName = Name;
            param.SqlDbType = sqlDbTypeWithValue.SqlDbType;
            param.Value = sqlDbTypeWithValue.Value;
            return param;
        }

        class SqlDbTypeWithValue
        {
            public SqlDbType SqlDbType;
            public object Value;
        }

        /// <summary>
        /// Holds one entry per DbType, with the SqlDbType and sample value from its first
        /// registration.
        /// </summary>
        static Dictionary<DbType, SqlDbTypeWithValue> m_dbTypeToSqldbTypeWithValue;

        static private void AddTypeMapping(
                Type type,
                DbType dbType,
                string tsqlType,
                SqlDbType sqlDbType,
                object sampleValue)
        {
            AddTypeMappingImpl(type, dbType, tsqlType, sqlDbType, sampleValue);
            // Value types are also registered as Nullable<T>, so int and int? both map to Int32
            // and "int". byte[] is a reference type and gets no nullable entry.
            if (type.IsValueType)
            {
                AddTypeMappingImpl(
                    typeof(Nullable<>).MakeGenericType(type),
                    dbType,
                    tsqlType,
                    sqlDbType,
                    sampleValue);
            }
        }

        static private void AddTypeMappingImpl(
            Type type,
            DbType dbType,
            string tsqlType,
            SqlDbType sqlDbType,
            object sampleValue)
        {
            // Dictionary.Add throws on a duplicate type, so each CLR type may be registered only
            // once.
            DbTypeMap.Add(
                type,
                dbType);
            TsqlTypeMap.Add(
                type,
                tsqlType);
            // int and int? share DbType.Int32, so the second registration is skipped here. double
            // and float both use SqlDbType.Float but keep separate DbTypes, so each is added.
            if (!m_dbTypeToSqldbTypeWithValue.ContainsKey(dbType))
            {
                SqlDbTypeWithValue sqlDbTypeWithValue = new SqlDbTypeWithValue();
                sqlDbTypeWithValue.SqlDbType = sqlDbType;
                sqlDbTypeWithValue.Value = sampleValue;
                m_dbTypeToSqldbTypeWithValue.Add(
                    dbType,
                    sqlDbTypeWithValue);
            }
        }

        static Parameter()
        {
            // The tables must exist before the AddTypeMapping calls below, which add to them.
            DbTypeMap = new Dictionary<Type, DbType>();
            TsqlTypeMap = new Dictionary<Type, string>();
            m_dbTypeToSqldbTypeWithValue = new Dictionary<DbType, SqlDbTypeWithValue>();
            // The sample values fill parameters built by ToSqlParameter. The Guid and DateTime
            // samples are fixed once, when the type is first used.
            // Without a length T-SQL declares a string parameter as nvarchar(1).
            AddTypeMapping(typeof(String), DbType.String, "nvarchar(max)", SqlDbType.NVarChar, "");
            AddTypeMapping(typeof(Guid), DbType.Guid, "uniqueidentifier", SqlDbType.UniqueIdentifier, Guid.NewGuid());
            AddTypeMapping(typeof(int), DbType.Int32, "int", SqlDbType.Int, 1);
            AddTypeMapping(typeof(long), DbType.Int64, "bigint", SqlDbType.BigInt, 1);
            AddTypeMapping(typeof(DateTime), DbType.DateTime, "datetime", SqlDbType.DateTime, DateTime.Now);
            AddTypeMapping(typeof(bool), DbType.Boolean, "bit", SqlDbType.Bit, true);
            AddTypeMapping(typeof(short), DbType.Int16, "smallint", SqlDbType.SmallInt, 1);
            AddTypeMapping(typeof(double), DbType.Double, "float", SqlDbType.Float, 1.1);
            AddTypeMapping(typeof(float), DbType.Single, "float", SqlDbType.Float, 1.1);
            AddTypeMapping(typeof(byte), DbType.Byte, "tinyint", SqlDbType.TinyInt, 1);
            AddTypeMapping(typeof(byte[]), DbType.Binary, "varbinary", SqlDbType.VarBinary, new byte[] { });
        }

        public static bool IsTypeNative(Type t)
        {
            // True for every registered type and its nullable form; enums and any other types
            // return false.
            return DbTypeMap.ContainsKey(t);
        }

        public override string ToString()
        {
            // Reads TsqlParamType, so it throws for a type without a T-SQL mapping.
            return Name + " " + TsqlParamType;
        }

        public string TypeName
        {
            get
            {
                // Computed lazily and cached; setting TypeName to null makes the next read
                // recompute it from Type.
                if (typename == null)
                    typename = DataAccessLayerGenerator.GetTypeName(Type);
                return typename;
            }
            set
            {
                typename = value;
            }
        }
    }
}
