/*
 * Maps the Language enum to two code schemes: two-letter neutral culture codes kept as public
 * string constants, and three-letter legacy codes kept in switch statements. The neutral-code
 * lookups use reflection and pair a constant with a Language member by matching names, so each
 * constant must be named exactly like its enum member. The legacy lookups cover a fixed set of
 * languages and throw for any other. HasLegacyCultureCode tests for a legacy code by catching that
 * exception.
 */
using System;
using System.Reflection;

namespace Alvovio.Installation.Xml
{
    public class CultureCode
    {
        /// <summary>
        /// GetLanguageCultureCode and GetCultureCodeLanguage pair these fields with Language
        /// members by name. Renaming a field breaks its mapping.
        /// </summary>
        public const string English = "en";
        public const string Spanish = "es";
        public const string Portugese = "pt";
        public const string French = "fr";
        public const string German = "de";
        public const string Italian = "it";
        public const string Russian = "ru";
        public const string Korean = "ko";
        public const string Japanese = "ja";
        public const string ChineseSimplified = "zh-CHS";
        public const string ChineseTraditional = "zh-CHT";

        /// <summary>
        /// Returns false for any Language that has no case in GetLanguageLegacyCultureCode, such as
        /// ChineseTraditional or Korean. It finds this out by catching the thrown exception.
        /// </summary>
        public static bool HasLegacyCultureCode(Language language)
        {
            try
            {
                GetLanguageLegacyCultureCode(language);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string GetLanguageLegacyCultureCode(Language language)
        {
            switch (language)
            {
                case Language.English:
                    return "ENU";
                case Language.French:
                    return "FRA";
                case Language.Spanish:
                    return "ESP";
                case Language.Russian:
                    return "RUS";
                case Language.Portugese:
                    return "PTG";
                case Language.German:
                    return "DEU";
                case Language.Italian:
                    return "ITA";
                case Language.Japanese:
                    return "JPN";
                case Language.ChineseSimplified:
                    return "CHS";
                default:
                    throw new ArgumentException(string.Format("There is no associated legacy CultureCode for Language '{0}'", language.ToString()));
            }
        }

        /// <summary>
        /// This is the inverse of GetLanguageLegacyCultureCode. Matching is exact and
        /// case-sensitive, so "enu" or a null code throws ArgumentException.
        /// </summary>
        public static Language GetLegacyCultureCodeLanguage(string legacyCultureCode)
        {
            switch (legacyCultureCode)
            {
                case "ENU":
                    return Language.English;
                case "FRA":
                    return Language.French;
                case "ESP":
                    return Language.Spanish;
                case "RUS":
                    return Language.Russian;
                case "PTG":
                    return Language.Portugese;
                case "DEU":
                    return Language.German;
                case "ITA":
                    return Language.Italian;
                case "JPN":
                    return Language.Japanese;
                case "CHS":
                    return Language.ChineseSimplified;
                default:
                    throw new ArgumentException(string.Format("The legacy CultureCode '{0}' is invalid or there is no associated Language", legacyCultureCode));
            }
        }

        public static string GetLanguageCultureCode(Language language)
        {
            // GetFields() without binding flags returns the public fields, here the constants. A
            // Language with no constant of the same name falls through to the exception below.
            foreach (FieldInfo field in typeof(CultureCode).GetFields())
            {
                if (field.Name == language.ToString())
                {
                    return (string)field.GetValue(null);
                }
            }

            throw new ArgumentException(string.Format("There is no associated CultureCode for Language '{0}'", language.ToString()));
        }

        public static Language GetCultureCodeLanguage(string neutralCultureCode)
        {
            foreach (FieldInfo field in typeof(CultureCode).GetFields())
            {
                // Uses ordinal string equality, so "EN" or "en-US" matches no constant.
                if ((string)field.GetValue(null) == neutralCultureCode)
                {
                    // Turns the matched field name back into the enum value. This throws if a
                    // constant has no Language member of the same name.
                    return (Language)Enum.Parse(typeof(Language), field.Name);
                }
            }
            // An unmatched or null code returns English instead of throwing, unlike the other
            // three lookups.
            return Language.English;
        }
    }
}
