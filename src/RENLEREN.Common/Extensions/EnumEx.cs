/*
 * Maps enum members to and from text. A member's text is its EnumDataAttribute Value if it has
 * one, else its XmlEnumAttribute name, else its number or its name. DescriptionOf follows a
 * similar chain that ends at DescriptionAttribute. TryParseEnum and the EnumValueOf overloads
 * match input against that text ignoring case, then against numeric values, and GetAll pairs each
 * value with its DescriptionOf text.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Collections;

namespace RENLEREN.Common
{
    public static class EnumHelper
    {
        /// <summary>
        /// Finds the attribute on the member named by ToString and returns null when none is
        /// applied. If TAttr is applied more than once, SingleOrDefault throws
        /// InvalidOperationException. Element [0] needs ToString to name a declared member, because
        /// otherwise GetMember returns an empty array.
        /// </summary>
        public static TAttr GetAttribute<TAttr>(this Enum enumeration) where TAttr : Attribute
        {
            return enumeration
                .GetType()
                .GetMember(enumeration.ToString())[0]
                .GetCustomAttributes(typeof(TAttr), false)
                .Cast<TAttr>()
                .SingleOrDefault();
        }

        public static string StringValueOf(Enum enumerator, bool checkIntValue = true)
        {
            return ValueOf(enumerator, checkIntValue)?.ToString();
        }

        /// <summary>
        /// The raw result is cast, so TValue must match what ValueOf produced: the EnumData Value
        /// object, or a string in every other case. A mismatch throws InvalidCastException.
        /// </summary>
        public static TValue ValueOf<TValue>(Enum enumerator, bool checkIntValue = true)
        {
            return (TValue)ValueOf(enumerator, checkIntValue);
        }

        public static object ValueOf(Enum enumerator, bool checkIntValue = true)
        {
            // GetField returns null when ToString names no single member, for example an undefined
            // number or a flags combination such as "A, B". The empty arrays then lead straight to
            // the fallback.
            var p = enumerator.GetType().GetField(enumerator.ToString());
            var attribute = p == null ? new EnumDataAttribute[0] : (EnumDataAttribute[])p.GetCustomAttributes(typeof(EnumDataAttribute), false);
            var xmlAttribute = p == null ? new XmlEnumAttribute[0] : (XmlEnumAttribute[])p.GetCustomAttributes(typeof(XmlEnumAttribute), false);

            if (attribute.Length > 0)
                return attribute[0].Value;
            else if (xmlAttribute.Length > 0)
                return xmlAttribute[0].Name;
            else
            {
                // With Active = 1 and no attributes, checkIntValue true gives "1" and false gives
                // "Active". Unboxing to int throws InvalidCastException when the underlying type
                // is not int, for example byte or long, and the catch then returns the other form.
                try
                {
                    if (checkIntValue)
                        return ((int)(object)enumerator).ToString();
                    else
                        return enumerator.ToString();
                }
                catch (Exception)
                {
                    if (checkIntValue)
                        return enumerator.ToString();
                    else
                        return ((int)(object)enumerator).ToString();
                }
            }
        }

        /// <summary>
        /// The value must name a declared member, since fi is read directly. The search order is
        /// EnumData Description, then DescriptionAttribute, then the int value as text, then the
        /// name if unboxing to int fails.
        /// </summary>
        public static string DescriptionOf(Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            var attributes = (EnumDataAttribute[])fi.GetCustomAttributes(typeof(EnumDataAttribute), false);

            if (attributes.Length > 0)
                return attributes[0].Description;
            else
            {
                var descriptionAttributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (descriptionAttributes.Length > 0)
                    return descriptionAttributes[0].Description;
                else
                {
                    try
                    {
                        return ((int)(object)value).ToString();
                    }
                    catch (Exception)
                    {
                        return value.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// A member matches when its ValueOf text, in number form or name form, equals the input
        /// ignoring case. The first match in Enum.GetNames order wins, and no match throws
        /// ArgumentException.
        /// </summary>
        [Obsolete("Use o método EnumValueOf<T>")]
        public static object EnumValueOf(string value, Type enumType)
        {
            if (!enumType.IsEnum)
                throw new ArgumentException("\"T\" precisa ser do tipo Enumerador");
            else {
                foreach (string name in Enum.GetNames(enumType))
                {
                    if (EnumHelper.StringValueOf((Enum)Enum.Parse(enumType, name), true).Equals(value, StringComparison.InvariantCultureIgnoreCase) ||
                        EnumHelper.StringValueOf((Enum)Enum.Parse(enumType, name), false).Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return Enum.Parse(enumType, name);
                    }
                }

                throw new ArgumentException(string.Format("String especificada [{0}] não existe no enumerador {1}", value, enumType.ToString()));
            }
        }

        /// <summary>
        /// Returns default(T), the zero value, when nothing matches. A null string still throws
        /// ArgumentNullException from TryParseEnum.
        /// </summary>
        public static T EnumValueOf<T>(this string value) where T : struct, IConvertible
        {
            return EnumValueOf<T>(value, default(T));
        }

        public static T EnumValueOf<T>(this string value, T defaultValue) where T : struct, IConvertible
        {
            T enumValue;

            if (TryParseEnum<T>(value, out enumValue))
            {
                return enumValue;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The number takes the string path, so it first competes with member texts. 1 matches a
        /// member whose EnumData Value is "1" before the numeric pass looks for the value 1.
        /// </summary>
        public static T EnumValueOf<T>(int value) where T : struct, IConvertible
        {
            return EnumValueOf<T>(value.ToString());
        }

        public static T EnumValueOf<T>(int value, T defaultValue) where T : struct, IConvertible
        {
            return EnumValueOf<T>(value.ToString(), defaultValue);
        }

        /// <summary>
        /// Makes two passes over Enum.GetValues. The first compares the input, ignoring case, with
        /// StringValueOf(..., false), so attribute values, XmlEnum names and member names all
        /// parse. The second runs only if the input parses as int and compares through
        /// Convert.ToInt64, so any underlying type works. For example, "active" matches Active and
        /// "1" matches the member whose value is 1. On false, enm is default(T).
        /// </summary>
        public static bool TryParseEnum<T>(string value, out T enm) where T : struct
        {
            if (value == null)
                throw new ArgumentNullException("value");

            Type type = typeof(T);
            enm = default(T);

            if (!type.IsEnum)
                throw new ArgumentException("\"T\" precisa ser do tipo Enumerador");

            var enumArray = Enum.GetValues(type);

            foreach (Enum enumValue in enumArray)
            {
                if (StringValueOf(enumValue, false).Equals(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    enm = (T)(object)enumValue;
                    return true;
                }
            }

            int n_value;

            if (int.TryParse(value, out n_value))
            {
                foreach (Enum enumValue in enumArray)
                    if (Convert.ToInt64(enumValue) == n_value)
                    {
                        enm = (T)(object)enumValue;
                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Get all the direct values of the given type
        /// </summary>
        /// <typeparam name="TEnum">Type of the enumeration.</typeparam>
        /// <returns></returns>
        public static IDictionary<Enum, string> GetAll<TEnum>() where TEnum : struct
        {
            return GetAll(typeof(TEnum));
        }

        /// <summary>
        /// Get all the direct values of the given type
        /// </summary>
        /// <param name="enumerationType">Type of the enumeration.</param>
        /// <returns></returns>
        public static IDictionary<Enum, string> GetAll(Type enumerationType)
        {
            // Check if this type is enumeration
            if (!enumerationType.IsEnum)
                throw new ArgumentException("Enumeration type is expected.");

            var dictionary = new Dictionary<Enum, string>();

            // Iterate through the enumeration and read all its direct values
            foreach (Enum value in Enum.GetValues(enumerationType))
            {
                string description = DescriptionOf(value);
                
                dictionary.Add(value, description);
            }

            return dictionary;
        }
    }
}
