/*
 * Represents a list item as a value paired with display text. ValueAsString formats numbers and
 * dates in a culture-independent way, and Display never returns null.
 */
using System;
using System.Globalization;
using RENLEREN.Common.Helpers;

namespace RENLEREN.Common.Types
{
    /// <summary>
    /// Representa um item de listagem
    /// </summary>
    public class ValueDisplayItem : IValueDisplayItem
    {
        /// <summary>
        /// Valor do item
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Obtem o valor convertido para String
        /// </summary>
        public string ValueAsString
        {
            get
            {
                // A null value yields the marker "{?NULL}" instead of an empty string.
                if (Value == null)
                    return "{?NULL}";
                else if (this.Value is decimal)
                {
                    // en-US formatting fixes the decimal separator as '.', for example 2.5m gives
                    // "2.5" whatever the current culture is.
                    return ((decimal)Value).ToString(CultureInfo.GetCultureInfo("en-US"));
                }
                else if (this.Value is double)
                    return ((double)Value).ToString(CultureInfo.GetCultureInfo("en-US"));
                else if (this.Value is float)
                    return ((float)Value).ToString(CultureInfo.GetCultureInfo("en-US"));
                else if (this.Value is DateTime)
                {
                    DateTime dtValue = (DateTime)Value;
                    // Any nonzero time of day, including milliseconds alone, selects the date-time
                    // form. Exactly midnight gives only "yyyy-MM-dd".
                    if (dtValue.TimeOfDay.TotalSeconds > 0)
                        return dtValue.ToString("yyyy-MM-dd HH:mm:ss");
                    else
                        return dtValue.ToString("yyyy-MM-dd");
                }
                else
                    return this.Value.ToString();
            }
        }

        private string _display = null;
        /// <summary>
        /// Texto para exibição
        /// </summary>
        public string Display
        {
            // Unset or null display text reads as "".
            get { return _display ?? ""; }
            set { _display = value; }
        }

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public ValueDisplayItem() { }

        public ValueDisplayItem(string display, object value)
        {
            this.Value = value;
            this.Display = display;
        }

        public override bool Equals(object obj)
        {
            return ComparerHelper.Equals(this, obj, ComparerHelperOptions.None);
        }

        public override int GetHashCode()
        {
            // Computes (91 + value hash) * 7 + display hash, with 0 for a null value.
            int hashCode = unchecked(13 * 7);
            return (((hashCode + (this.Value == null ? 0 : this.Value.GetHashCode())) * 7
                + (this.Display == null ? 0 : this.Display.GetHashCode())));
        }
    }
}
