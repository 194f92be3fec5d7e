/*
 * Describes one column of an editable grid through public fields (name, SQL type, visibility,
 * editability, edit mode, list items) and derives a display format from the SQL type. Format reads
 * the corrected current UI culture and dispatches on the lowercased type name. Numeric types get a
 * custom .NET numeric format string, built by GetNumberFormatString from the culture's group sizes
 * and decimal digit count.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Controls;

namespace Brareza.AssetContractCommon.Controls
{
	public class EditableGridControlColumn
	{
		public string columnName;
		public string displayName;
		public string defaultValue;
		/// <summary>
		/// The default type matches no case in Format, so a column left at this type gets an empty
		/// format.
		/// </summary>
		public string sqlType = "nvarchar(100)";
		public bool bIsNullable = true;
		public bool bIsVisible = true;
		public bool bIsEditable = true;
		public string dataMask;
		public string Type;
		public int displayOrder = -1;
		public string shortName;
		public bool bIsKey;
		public bool bIgnoreColumn = false;
		public bool bIsUrl = false;
		public string onClickFunction;
		public EditableColumnEditMode columEditMode = EditableColumnEditMode.Normal;
		public NameValueCollection ListItems;

		public enum EditableColumnEditMode 
		{ 
			Normal=0, 
			List=1, 
			Button=2 
		}

        public string Format
        {
            get
            {

                //propagating the CurrentCulture into the cInfo looks like strange thing in ASP.NET world,
                //but it works properly
                System.Globalization.CultureInfo cInfo = LocalisationHelper.GetCorrectedCurrentUICulture(); 

                // Matching ignores case but needs the exact name: "Float" matches, while "decimal"
                // or "nvarchar(100)" fall through to an empty string; a null sqlType throws
                // NullReferenceException.
                switch (sqlType.ToLower())
                {
                    case "bit":
                        return String.Empty;
                    case "float":
                        return GetDecimalFormatString(cInfo);
                    case "int":
                        return GetIntFormatString(cInfo);
                    case "datetime":
                        return cInfo.DateTimeFormat.ShortDatePattern;
                    case "money":
                        return GetMoneyFormatString(cInfo);
                }
                return String.Empty;
            }
        }

        public static string GetMoneyFormatString(CultureInfo cInfo){
            return GetNumberFormatString(cInfo.NumberFormat.CurrencyGroupSizes, cInfo.NumberFormat.CurrencyDecimalDigits);
        }

        public static string GetDecimalFormatString(CultureInfo cInfo)
        {
 			return GetNumberFormatString(cInfo.NumberFormat.NumberGroupSizes, cInfo.NumberFormat.NumberDecimalDigits);
        }

        /// <summary>
        /// Ignores the culture; "0" prints whole numbers with no group separators.
        /// </summary>
        public static string GetIntFormatString(CultureInfo cInfo)
        {
            return "0";
        }

        public static string GetNumberFormatString(int[] currencyGroupSizes, int currencyDecimalDigits)
        {
            StringBuilder sb = new StringBuilder(15);
            string f10odd = "";
            int g = 0;
            int prevI = 0;
            // Builds the integer part from right to left: for each group size it prepends that
            // many placeholders, only the very first being '0', then a comma. For sizes {3} this
            // yields ",##0" with g = 3.
            foreach (int i in currencyGroupSizes)
            {
                //add zeros between separators
                for (int j = 0; j < i; j++)
                {
                    f10odd = (g == 0 ? '0' : '#') + f10odd;
                    g++;
                }
                //add separator
                f10odd = ',' + f10odd;
                prevI = i;
            }
            //fill the rest
            for (int j = g; j < 10; j++)
            {
                f10odd = '#' + f10odd;
                if (g % prevI == 0)
                {
                    f10odd = ',' + f10odd;
                }
                g++;
            }
            sb.Append(f10odd);
            // Required zeros for the culture's decimal digits, then seven optional ones: 2 digits
            // appends ".00#######", and 0 digits adds no decimal part.
            if (currencyDecimalDigits > 0)
            {
                sb.Append('.');
                for (int j = 0; j < currencyDecimalDigits; j++)
                {
                    sb.Append('0');
                }
                sb.Append("#######");
            }
            return sb.ToString();
        }
	}
}
