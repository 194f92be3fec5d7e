/*
 * Maps CLR types to DbType values and back through two mirrored static tables that are built on
 * first read, and coerces values into a target type. The Type-keyed ConvertValue turns null into
 * DBNull, returns exact matches unchanged, parses Guids from text and otherwise uses
 * Convert.ChangeType. The DbType-keyed overload maps back to a Type, returns null for null, DBNull
 * or unmapped input, and then delegates to the Type overload.
 */
using System;
using System.Collections;
using System.Data;

namespace Brareza.Resource.Utilities
{
	public class DatabaseHelper
	{
		/// <summary>
		/// Both tables stay null until their property is first read, then hold the same seventeen
		/// pairs, one the reverse of the other.
		/// </summary>
		private static Hashtable m_oSystemTypeDbTypeHT = null;
		private static Hashtable m_oDbTypeSystemTypeHT = null;

		public static Hashtable SystemTypeDbTypeHT
		{
			get{
				// Filled once, and later reads return the cached table; types not listed, such as
				// char or sbyte, get no entry.
				if( m_oSystemTypeDbTypeHT == null )
				{
					m_oSystemTypeDbTypeHT = new Hashtable();
					m_oSystemTypeDbTypeHT[typeof(bool)] = DbType.Boolean;
					m_oSystemTypeDbTypeHT[typeof(byte)] = DbType.Byte;
					m_oSystemTypeDbTypeHT[typeof(byte[])] = DbType.Binary;
					m_oSystemTypeDbTypeHT[typeof(System.DateTime)] = DbType.DateTime;
					m_oSystemTypeDbTypeHT[typeof(decimal)] = DbType.Decimal;
					m_oSystemTypeDbTypeHT[typeof(double)] = DbType.Double;
					m_oSystemTypeDbTypeHT[typeof(float)] = DbType.Single;
					m_oSystemTypeDbTypeHT[typeof(System.Guid)] = DbType.Guid;
					m_oSystemTypeDbTypeHT[typeof(short)] = DbType.Int16;
					m_oSystemTypeDbTypeHT[typeof(int)] = DbType.Int32;
					m_oSystemTypeDbTypeHT[typeof(long)] = DbType.Int64;
					m_oSystemTypeDbTypeHT[typeof(object)] = DbType.Object;
					m_oSystemTypeDbTypeHT[typeof(string)] = DbType.String;
					m_oSystemTypeDbTypeHT[typeof(System.TimeSpan)] = DbType.Time;
					m_oSystemTypeDbTypeHT[typeof(ushort)] = DbType.UInt16;
					m_oSystemTypeDbTypeHT[typeof(uint)] = DbType.UInt32;
					m_oSystemTypeDbTypeHT[typeof(ulong)] = DbType.UInt64;
				}
				return m_oSystemTypeDbTypeHT;
			}
		}

		public static Hashtable DbTypeSystemTypeHT
		{
			get{
				if( m_oDbTypeSystemTypeHT == null )
				{
					m_oDbTypeSystemTypeHT = new Hashtable();
					m_oDbTypeSystemTypeHT[DbType.Boolean] = typeof(bool);
					m_oDbTypeSystemTypeHT[DbType.Byte] = typeof(byte);
					m_oDbTypeSystemTypeHT[DbType.Binary] = typeof(byte[]);
					m_oDbTypeSystemTypeHT[DbType.DateTime] = typeof(System.DateTime);
					m_oDbTypeSystemTypeHT[DbType.Decimal] = typeof(decimal);
					m_oDbTypeSystemTypeHT[DbType.Double] = typeof(double);
					m_oDbTypeSystemTypeHT[DbType.Single] = typeof(float);
					m_oDbTypeSystemTypeHT[DbType.Guid] = typeof(System.Guid);
					m_oDbTypeSystemTypeHT[DbType.Int16] = typeof(short);
					m_oDbTypeSystemTypeHT[DbType.Int32] = typeof(int);
					m_oDbTypeSystemTypeHT[DbType.Int64] = typeof(long);
					m_oDbTypeSystemTypeHT[DbType.Object] = typeof(object);
					m_oDbTypeSystemTypeHT[DbType.String] = typeof(string);
					m_oDbTypeSystemTypeHT[DbType.Time] = typeof(System.TimeSpan);
					m_oDbTypeSystemTypeHT[DbType.UInt16] = typeof(ushort);
					m_oDbTypeSystemTypeHT[DbType.UInt32] = typeof(uint);
					m_oDbTypeSystemTypeHT[DbType.UInt64] = typeof(ulong);
				}
				return m_oDbTypeSystemTypeHT;
			}
		}

		/// <summary>
		/// A missing type gives a null lookup, and unboxing null to DbType throws
		/// NullReferenceException.
		/// </summary>
		public static DbType SystemTypeToDbType( Type oType )
		{
			return (DbType)SystemTypeDbTypeHT[oType];
		}

		public static Type DbTypeToSystemType( DbType eType )
		{
			// Unlike the forward lookup, an unmapped DbType returns null instead of throwing.
			return (Type)DbTypeSystemTypeHT[eType];
		}

		public static object ConvertValue(object oValue, Type oType)
		{
			// The lookup runs before the null check, so an unmapped target type throws even when
			// the value is null.
			DbType eType = DatabaseHelper.SystemTypeToDbType( oType );

			if( oValue == null || 
				oValue == Convert.DBNull )
				return Convert.DBNull;

			// Only an exact type match skips conversion; for example an int 5 with target long
			// still goes through ChangeType and becomes 5L.
			if( oValue.GetType() == oType )
				return oValue;

			switch( eType )
			{
				case DbType.Boolean:
                    return Convert.ChangeType(oValue, oType);
				case DbType.Byte:
                    return Convert.ChangeType(oValue, oType);
				case DbType.Binary:
                    return Convert.ChangeType(oValue, oType);
				case DbType.DateTime:
                    return Convert.ChangeType(oValue, oType);
				case DbType.Decimal:
                    return Convert.ChangeType(oValue, oType);
				case DbType.Double:
                    return Convert.ChangeType(oValue, oType);
				case DbType.Single:
                    return Convert.ChangeType(oValue, oType);
				// Convert.ChangeType cannot produce a Guid, so the value's text is parsed instead,
				// and text not in a Guid format throws FormatException.
				case DbType.Guid:
					return new System.Guid( oValue.ToString() );
				case DbType.Int16:
                    return Convert.ChangeType(oValue, oType);
				case DbType.Int32:
                    return Convert.ChangeType(oValue, oType);
				case DbType.Int64:
                    return Convert.ChangeType(oValue, oType);
				case DbType.Object:
                    return Convert.ChangeType(oValue, oType);
				case DbType.String:
                    return Convert.ChangeType(oValue, oType);
				case DbType.Time:
                    return Convert.ChangeType(oValue, oType);
				case DbType.UInt16:
                    return Convert.ChangeType(oValue, oType);
				case DbType.UInt32:
                    return Convert.ChangeType(oValue, oType);
				case DbType.UInt64:
                    return Convert.ChangeType(oValue, oType);
			}
            return Convert.ChangeType(oValue, oType);
		}

		/// <summary>
		/// Returns null, not DBNull, for empty input, so the two overloads differ on empty values.
		/// </summary>
		public static object ConvertValue(object oValue, DbType eType)
		{
			Type oType = DatabaseHelper.DbTypeToSystemType( eType );

			if( oType == null ||
				oValue == null ||
				oValue == System.DBNull.Value )
				return null;

			if( oValue.GetType() == oType )
				return oValue;

			// Example: "42" with DbType.Int32 maps to int, is not already an int, and the Type
			// overload returns 42.
			return ConvertValue( oValue, oType );
		}
	}
}
