using System;
using System.Threading;
using System.Globalization;

namespace Brareza.AssetContractCommon.Controls
{
    public class LocalisationHelper
    {
        /// <summary>
        /// Returns the current UI culture, with the number separators corrected for Swedish
        /// </summary>
        public static CultureInfo GetCorrectedCurrentUICulture()
        {
            CultureInfo retval = Thread.CurrentThread.CurrentUICulture;

            // Applies only when a Swedish culture still uses "." as its decimal separator. It then
            // switches to a space for grouping and a comma for decimals, and sets the currency
            // grouping to ".".
            if (retval.TwoLetterISOLanguageName == "sv" && retval.NumberFormat.NumberDecimalSeparator == ".")
            {
                // A copy is changed, since the thread's own CultureInfo is usually read-only.
                retval = (CultureInfo)retval.Clone();
                retval.NumberFormat.NumberGroupSeparator = " ";
                retval.NumberFormat.NumberDecimalSeparator = ",";
                retval.NumberFormat.CurrencyGroupSeparator = ".";
                retval.NumberFormat.CurrencyDecimalSeparator = ",";
            }

            return retval;
        }

        /// <summary>
        /// Takes a displayed string and parses it to an internal value based on the SQL type and the current UI culture
        /// </summary>
        /// <param name="val">string containing the control '.Text' value</param>
        /// <param name="sqlType">SQL data type of the attribute</param>
        public static object ParseAttribValue(string val, string sqlType)
        {
            object retval = null;

            CultureInfo cultureInfo = GetCorrectedCurrentUICulture();
            NumberStyles currencyNumStyle = NumberStyles.Currency;
            NumberStyles floatNumStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;
            NumberStyles intNumStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands;

            // Null or empty input maps to DBNull so that the database column is cleared.
            if (string.IsNullOrEmpty(val))
            {
                retval = DBNull.Value;
            }
            else
            {

                switch (sqlType.ToLower())
                {
                    case "datetime":
                        // Parsed with the corrected culture's date format. Invalid text throws
                        // FormatException.
                        retval = DateTime.Parse(val.ToString(), cultureInfo.DateTimeFormat);
                        break;

                    case "money":
                    case "smallmoney":
                        // The Currency style allows symbols, grouping and parentheses. With
                        // Swedish corrected, "1.234,50" parses as 1234.5.
                        retval = decimal.Parse(val.ToString(), currencyNumStyle, cultureInfo.NumberFormat);
                        break;

                    case "float":
                    case "decimal":
                    case "real":
                    case "numeric":
                        // Decimal and numeric columns also parse as double here, so large or very
                        // precise values can lose digits.
                        retval = double.Parse(val.ToString(), floatNumStyle, cultureInfo.NumberFormat);
                        break;

                    case "int":
                    case "smallint":
                    case "tinyint":
                        // These integer types parse as int, so values outside the Int32 range
                        // throw OverflowException.
                        retval = int.Parse(val.ToString(), intNumStyle, cultureInfo.NumberFormat);
                        break;

                    case "bigint":
                        retval = long.Parse(val.ToString(), intNumStyle, cultureInfo.NumberFormat);
                        break;

                    default:
                        retval = val;
                        break;
                }
            }

            return retval;
        }

        /// <summary>
        /// Takes a value from an item and converts it to the string equivalent, adjusting formatting on the way
        /// </summary>
        /// <param name="val">Item attribute value</param>
        /// <param name="sqlType">Item attribute sql type</param>
        /// <returns>string - value formatted to the correct culture</returns>
        public static string GenerateAttributeValue(object val, string sqlType)
        {
            string retval = string.Empty;

            CultureInfo cultureInfo = (CultureInfo)GetCorrectedCurrentUICulture().Clone();
            // The currency symbol is blanked, so "C" formatting gives only separators and sign.
            // For example, 1234.5 gives "1.234,50" under corrected Swedish.
            cultureInfo.NumberFormat.CurrencySymbol = String.Empty;

            if (val != null && val != DBNull.Value)
            {
                switch (sqlType.ToLower())
                {
                    case "money":
                    case "smallmoney":
                        decimal valMoney = Convert.ToDecimal(val);
                        retval = (valMoney).ToString("C", cultureInfo);
                        break;

                    case "float":
                    case "decimal":
                    case "real":
                    case "numeric":
                        // Float columns pass through decimal, so NaN, infinity, or values beyond
                        // the decimal range throw OverflowException.
                        decimal valFloat = Convert.ToDecimal(val);
                        retval = (valFloat).ToString("G", cultureInfo);
                        break;

                    case "int":
                    case "smallint":
                    case "tinyint":
                    case "bigint":
                        Int64 valInt = Convert.ToInt64(val);
                        retval = (valInt).ToString("G", cultureInfo);
                        break;

                    default:
                        // Null and DBNull return an empty string. Other types use their plain
                        // ToString.
                        retval = val.ToString();
                        break;
                }
            }

            return retval;
        }
    }
}
