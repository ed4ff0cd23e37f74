using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using RENLEREN.Common.Attributes;

namespace RENLEREN.Common.Helpers
{
    // Helper class for working with enums
    public static class EnumHelper
    {
        /// <summary>
        /// Metodo para retorna um determinado atributo de um Enumerador
        /// </summary>
        /// <typeparam name="T">Tipo do atributo a ser retornado</typeparam>
        /// <typeparam name="Expected">Valor a ser retornado</typeparam>
        /// <param name="enumeration">Enumeration value</param>
        /// <param name="expression">Expression</param>
        /// <returns>Attribute property value of expected type</returns>
        public static Expected GetAttributeValue<T, Expected>(this Enum enumeration, Func<T, Expected> expression)
            where T : Attribute
        {
            // Requires a declared member: a combined or undeclared value makes ToString return
            // digits or a comma list, GetMember comes back empty, and [0] throws. SingleOrDefault
            // throws if T is applied more than once.
            T attribute =
                enumeration
                    .GetType()
                    .GetMember(enumeration.ToString())[0]
                    .GetCustomAttributes(typeof(T), false)
                    .Cast<T>()
                    .SingleOrDefault();
            
            if(attribute == null)
            {
                // With no attribute, the caller gets default(Expected), for example null for
                // string or 0 for int.
                return default(Expected);
            }
            
            return expression(attribute);
        }

        /// <summary>
        /// Metodo para retorna a string de um determinado valor de um Enumerador pela verificação de um Atributo
        /// No final, se não for encontrada nenhum atributo, retorna-se o valor Int do enumerador.
        /// </summary>
        /// <param name="value">Enum value</param>
        /// <param name="checkIntValue">Se verdadeiro, retorna o valor int do enumerador quando não houver atributo; senão, retorna o nome do enumerador</param>
        /// <returns>Retorna a string controlada por atributo do enumerador</returns>
        public static string StringValueOf(Enum value, bool checkIntValue = true)
        {
            var fi = value.GetType().GetField(value.ToString());

            var attribs = (EnumAttribute[])fi.GetCustomAttributes(typeof(EnumAttribute), false);
            var xmlAttribs = (XmlEnumAttribute[])fi.GetCustomAttributes(typeof(XmlEnumAttribute), false);

            // Precedence is EnumAttribute.Valor, then XmlEnumAttribute.Name, then the int or the
            // name.
            if (attribs.Length > 0)
            {
                return attribs[0].Valor.ToString();
            }
            else if (xmlAttribs.Length > 0)
            {
                return xmlAttribs[0].Name.ToString();
            }
            else
            {
                try
                {
                    // Unboxing to Int32 throws InvalidCastException unless the underlying type is
                    // int. The catch then returns the other form, so a byte-based enum with
                    // checkIntValue true returns its name.
                    return (checkIntValue ? ((Int32)(ValueType)value).ToString() : value.ToString());
                }
                catch (Exception)
                {
                    return (checkIntValue ? value.ToString() : ((Int32)(ValueType)value).ToString());
                }
            }
        }

        /// <summary>
        /// Retorna a descrição de um valor de um enumerador pela verificação de Atributo.
        /// No final, se não for encontrado nenhum atributo, retorna-se o valor Int do enumerador.
        /// </summary>
        /// <param name="value">Enumerador</param>
        /// <returns>Valor string que foi controlado pelo atributo EnumAttribute</returns>
        public static string DescriptionOf(Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            var attribs = (EnumAttribute[])fi.GetCustomAttributes(typeof(EnumAttribute), false);
            var descriptions = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Precedence is EnumAttribute.Descricao, then DescriptionAttribute, then the int
            // value, or the name if the underlying type is not int.
            if (attribs.Length > 0)
            {
                return attribs[0].Descricao.ToString();
            }
            else if (descriptions.Length > 0)
            {
                return descriptions[0].Description;
            }
            try
            {
                return ((Int32)(ValueType)value).ToString();
            }
            catch (Exception)
            {
                return value.ToString();
            }
        }

        public static object EnumValueOf(string value, Type enumType)
        {
            // Rejects non-enum types before Enum.GetNames is called.
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("\"T\" precisa ser do tipo Enumerador");
            }

            var enumValues = Enum.GetNames(enumType);
            foreach (string enumValue in enumValues)
            {
                // Matches either the attribute-or-int string or the attribute-or-name string,
                // ignoring case, and the first declared name wins. Example: a member Ativo = 1
                // with no attributes matches "1" or "ativo".
                if (EnumHelper.StringValueOf((Enum)Enum.Parse(enumType, enumValue)).Equals(value, StringComparison.InvariantCultureIgnoreCase) || EnumHelper.StringValueOf((Enum)Enum.Parse(enumType, enumValue), false).Equals(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return Enum.Parse(enumType, enumValue);
                }
            }
            throw new ArgumentException(string.Format("String especificada [{0}] não existe no enumerador {1}", value, enumType.ToString()));
        }

        /// <summary>
        /// Retorna um enumerador para um determinado valor
        /// </summary>
        /// <typeparam name="T">Tipo que será o enumerador retornado</typeparam>
        /// <param name="value">Valor de texto para ser pesquisado no emumerador. A busca é pelo atributo do enumerador</param>
        /// <returns>Enumerador "Tipado" retornado</returns>
        public static T EnumValueOf<T>(string value) where T : struct, IConvertible
        {
            return (T)EnumHelper.EnumValueOf(value, typeof(T));
        }

        public static T EnumValueOf<T>(int value) where T : struct, IConvertible
        {
            // Looks up the decimal text, so a member carrying an EnumAttribute matches only if its
            // Valor renders as that number.
            return (T)EnumHelper.EnumValueOf(value.ToString(), typeof(T));
        }

        public static Enum TryParseEnum(Type typeOfEnum, string value)
        {
            try
            {
                // Enum.Parse is case-sensitive and also accepts numeric text, even for numbers
                // with no declared member. Any failure returns null.
                return (Enum)Enum.Parse(typeOfEnum, value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns key-value pairs of enumeration values and their descriptions
        /// </summary>
        /// <typeparam name="TEnum">Enumeration type</typeparam>
        public static IDictionary<Enum, string> GetAll<TEnum>() where TEnum : struct
        {
            return GetAll(typeof(TEnum));
        }

        /// <summary>
        /// Returns key-value pairs of enumeration values and their descriptions
        /// </summary>
        /// <param name="enumerationType">Enumeration type</param>
        public static IDictionary<Enum, string> GetAll(Type enumerationType)
        {
            if (!enumerationType.IsEnum)
            {
                throw new ArgumentException("Enumeration type is expected.");
            }

            var dictionary = new Dictionary<Enum, string>();

            // Enum.GetValues repeats a value for each member that shares it, and Dictionary.Add
            // throws ArgumentException on the repeat.
            foreach (Enum value in Enum.GetValues(enumerationType))
            {
                string description = DescriptionOf(value);
                dictionary.Add(value, description);
            }

            return dictionary;
        }
    }
}
