/*
 * Converts enum values to and from text, using the DescriptionAttribute on each enum member
 * instead of the member name. ConvertTo walks every defined value and collects the descriptions of
 * those that match the input. For a [Flags] enum a value matches when its bits are set in the
 * input. It then joins the descriptions with ", ". ConvertFrom splits text on commas, maps each
 * trimmed piece back to the member with that description, and for [Flags] enums ORs the matches
 * together. The constructor checks once for [Flags], and that check picks the matching rule in
 * both directions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls;

namespace RENLEREN.Common.Converters
{
    internal class DescriptionEnumConverter : EnumConverter
    {
        private readonly Type _enumType;
        /// <summary>
        /// True when the enum type carries [Flags]; it switches both conversions between bit tests
        /// and exact equality.
        /// </summary>
        private readonly bool _isFlagEnum;
        const char Delimiter = ',';

        public DescriptionEnumConverter(Type type)
            : base(type)
        {
            _enumType = type;
            _isFlagEnum = _enumType.GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
                                         object value, Type destType)
        {
            Enum enums = value as Enum;
            if (enums != null)
            {
                var buffer = new List<string>();
                // Position in buffer of the zero-valued member's description, or -1. HasFlag with
                // a zero value is true for any input, so this position is kept for later removal.
                int indiceNone = -1;

                foreach (Enum e in Enum.GetValues(_enumType))
                {
                    // Example for [Flags] None=0, A=1, B=2 and value A|B: None, A and B all match
                    // here, so buffer gets three descriptions and indiceNone is 0.
                    if (_isFlagEnum ? enums.HasFlag(e) : enums.Equals(e))
                    {
                        if(_isFlagEnum && indiceNone == -1)
                        {
                            if(Convert.ToInt32(e) == 0)
                            {
                                indiceNone = buffer.Count; //none quando tem enums com valores, geralmente o enum none é none != 0
                            }
                        }

                        FieldInfo fi = _enumType.GetField(Enum.GetName(_enumType, e));
                        var att = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                        buffer.Add(att.Description);
                    }
                }

                // The zero member is dropped only when something else also matched, so A|B yields
                // "desc A, desc B" while a plain None value still yields its own description.
                if(_isFlagEnum && buffer.Count > 1 && indiceNone != -1)
                {
                    buffer.RemoveAt(indiceNone);
                }

                return string.Join(String.Format("{0} ", Delimiter), buffer);
            }
            return value;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var buffer = new List<object>();
            // A null value becomes an empty string, and text without commas is a single piece.
            var commaseparate = (value ?? string.Empty).ToString().Split(Delimiter);
            foreach (string s in commaseparate)
            {
                // Each trimmed piece is compared case-sensitively with the description of every
                // public field; fields without a DescriptionAttribute are skipped.
                foreach (var fi in _enumType.GetFields())
                {
                    var att = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                    if (att != null)
                    {
                        if (s.Trim() == att.Description)
                        {
                            buffer.Add(Enum.Parse(_enumType, fi.Name));
                        }
                    }

                }
            }

            // A non-flags enum with several matches keeps only the first one found.
            if (buffer.Count == 1 || buffer.Count > 1 && !_isFlagEnum)
                return buffer[0];
            
            if(buffer.Count > 1)
            {
                // The result is a boxed int, not a value of the enum type: "A, B" with A=1 and B=2
                // gives 3.
                int valorFinal = 0;
                foreach(object o in buffer)
                {
                    if(valorFinal == 0)
                        valorFinal = Convert.ToInt32(o);
                    else
                        valorFinal |= Convert.ToInt32(o);
                }

                return valorFinal;
            }

            // Reached when no piece matched any description.
            return null;
        }
    }
}
