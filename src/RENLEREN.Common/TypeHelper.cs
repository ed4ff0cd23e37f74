using System;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;

namespace RENLEREN.Common
{
    /// <summary>
    ///     Provides Some Type Conversion Helpers
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>
        ///     Performs a Type Conversion using the System.Convert class (IConvertible Interface.
        ///     The type is passed in as a type parameter. 
        ///     Use:
        ///     <code>int value = TypeHelper.SafeCHangeType<int>(strValue);</code>                     
        /// </summary>
        /// <typeparam name="T">Any type that implements IConvertible.</typeparam>
        /// <param name="sourceValue">Any value</param>
        public static T SafeChangeType<T>(object sourceValue) 
        {
            // Delegates to the Type overload and casts its object result back to T.
            return (T)TypeHelper.SafeChangeType(sourceValue, typeof(T));
        } 


        /// <summary>
        /// Performs a Type Conversion using the the System.Convert class (IConvertible Interface). 
        /// The type is passed in as a type.
        /// This method differs from the plain System.Convert functionality in that the 'Empty'
        /// result of non-nullable types, becomes the default value for that type instead of
        /// <see cref="System.Convert"/> which will throw an exception.
        /// 
        /// If the source value is null or if it cannot be converted the result is the 
        /// default value for the specified type and no exception is thrown.
        /// </summary> 
        /// <param name="sourceValue">Any value</param>
        /// <param name="targetType">type to convert the value to.</param>
        /// <returns>Result value as an object. You need to cast the result based on the target type</returns>
        public static object SafeChangeType(object sourceValue, Type targetType)
        {
            // retVal alone cannot signal success, because a successful conversion may itself be
            // null or a default. preserveRetVal marks success and decides what is returned.
            object retVal = null;
            bool preserveRetVal = false;

            if (sourceValue != null)
            {
                // Same type, or an object target: the value is returned as is, with no conversion.
                if (targetType == typeof (object) || sourceValue.GetType() == targetType)
                {
                    retVal = sourceValue;
                    preserveRetVal = true;
                }
                else if (sourceValue.GetType().IsSubclassOf(targetType))
                {
                    retVal = Convert.ChangeType(sourceValue, targetType);
                    preserveRetVal = true;
                }
                else if (targetType.IsNumericType())
                {
                    // Each numeric branch accepts both T and T?. Numeric sources go through
                    // Convert; any other source is parsed from its ToString text.
                    if (targetType == typeof (short) || targetType == typeof (short?))
                    {
                        if (sourceValue.GetType().IsNumericType())
                        {
                            retVal = Convert.ToInt16(sourceValue);
                            preserveRetVal = true;
                        }
                        else
                        {
                            short val;

                            // A parse failure leaves preserveRetVal false, so the default for the
                            // target type is returned at the end.
                            if (short.TryParse(sourceValue.ToString(), out val))
                            {
                                retVal = val;
                                preserveRetVal = true;
                            }
                        }
                    }
                    else if (targetType == typeof (ushort) || targetType == typeof (ushort?))
                    {
                        if (sourceValue.GetType().IsNumericType())
                        {
                            retVal = Convert.ToUInt16(sourceValue);
                            preserveRetVal = true;
                        }
                        else
                        {
                            ushort val;

                            if (ushort.TryParse(sourceValue.ToString(), out val))
                            {
                                retVal = val;
                                preserveRetVal = true;
                            }
                        }
                    }
                    else if (targetType == typeof (int) || targetType == typeof (int?))
                    {
                        if (sourceValue.GetType().IsNumericType())
                        {
                            // Convert rounds fractional sources to the nearest integer, ties to
                            // even. For example 2.5 becomes 2 and 3.5 becomes 4.
                            retVal = Convert.ToInt32(sourceValue);
                            preserveRetVal = true;
                        }
                        else
                        {
                            int val;

                            if (int.TryParse(sourceValue.ToString(), out val))
                            {
                                retVal = val;
                                preserveRetVal = true;
                            }
                        }
                    }
                    else if (targetType == typeof (uint) || targetType == typeof (uint?))
                    {
                        if (sourceValue.GetType().IsNumericType())
                        {
                            retVal = Convert.ToUInt32(sourceValue);
                            preserveRetVal = true;
                        }
                        else
                        {
                            uint val;

                            if (uint.TryParse(sourceValue.ToString(), out val))
                            {
                                retVal = val;
                                preserveRetVal = true;
                            }
                        }
                    }
                    else if (targetType == typeof (long) || targetType == typeof (long?))
                    {
                        if (sourceValue.GetType().IsNumericType())
                        {
                            retVal = Convert.ToInt64(sourceValue);
                            preserveRetVal = true;
                        }
                        else
                        {
                            long val;

                            if (long.TryParse(sourceValue.ToString(), out val))
                            {
                                retVal = val;
                                preserveRetVal = true;
                            }
                        }
                    }
                    else if (targetType == typeof (ulong) || targetType == typeof (ulong?))
                    {
                        if (sourceValue.GetType().IsNumericType())
                        {
                            try
                            {
                                // A negative source makes Convert throw OverflowException. It is
                                // caught here, so -1 yields the default instead of an exception.
                                retVal = Convert.ToUInt64(sourceValue);
                                preserveRetVal = true;
                            }
                            catch (OverflowException)
                            {
                            }
                        }
                        else
                        {
                            ulong val;
                            if (ulong.TryParse(sourceValue.ToString(), out val))
                            {
                                retVal = val;
                                preserveRetVal = true;
                            }
                        }
                    }
                    else if (targetType == typeof (decimal) || targetType == typeof (decimal?))
                    {   
                        // WorkAround: Decimal.TryParse has a bug when CurrentCurrency is Euro. 
                        // The workaround is to normalize the currency first and make sure the
                        // strings are normalized using the correct platform decimal delimiter
                        // before attempting TryParse
                        if (sourceValue is decimal)
                        {
                            // A decimal passes through unchanged. Every other source, numeric ones
                            // included, goes through its text.
                            retVal = sourceValue;  
                            preserveRetVal = true;
                        } 
                        else 
                        {
                            decimal val;
                            // Under a culture whose decimal separator is ".", the text "1,5"
                            // becomes "1.5" before it is parsed.
                            if (Decimal.TryParse(NormalizeStrDecimalValue(sourceValue.ToString()), out val))
                            {
                                retVal = val;
                                preserveRetVal = true;
                            }
                        }
                    }
                    else if (targetType == typeof (double) || targetType == typeof (double?))
                    {
                        // WorkAround: Decimal.TryParse has a bug when CurrentCurrency is Euro. 
                        // The workaround is to normalize the currency first and make sure the
                        // strings are normalized using the correct platform decimal delimiter
                        // before attempting TryParse
                        if (sourceValue is double)
                        {
                            retVal = sourceValue;
                            preserveRetVal = true;
                        }
                        else
                        {
                            double val;

                            if (double.TryParse(NormalizeStrDecimalValue(sourceValue.ToString()), out val))
                            {
                                retVal = val;
                                preserveRetVal = true;
                            }
                        }
                    }
                    else if (targetType == typeof (float) || targetType == typeof (float?))
                    {
                        // WorkAround: Decimal.TryParse has a bug when CurrentCurrency is Euro. 
                        // The workaround is to normalize the currency first and make sure the
                        // strings are normalized using the correct platform decimal delimiter
                        // before attempting TryParse
                        if (sourceValue is float)
                        {
                            retVal = sourceValue;
                            preserveRetVal = true;
                        }
                        else
                        {
                            float val;

                            if (float.TryParse(NormalizeStrDecimalValue(sourceValue.ToString()), out val))
                            {
                                retVal = val;
                                preserveRetVal = true;
                            }
                        }
                    }
                }
                else if (targetType == typeof (DateTime) || targetType == typeof (DateTime?))
                {
                    if (sourceValue is DateTime)
                    {
                        retVal = sourceValue;
                        preserveRetVal = true;
                    }
                    else if (sourceValue is string)
                    {
                        // The patterns check only the leading yyyy-MM-dd. DateTime.Parse then
                        // reads the whole string.
                        if  (rgDateTime.IsMatch((string) sourceValue) ||
                            rgDate.IsMatch((string) sourceValue))
                        {
                            retVal = DateTime.Parse((string) sourceValue);
                            preserveRetVal = true;
                        }
                        else if (rgTime.IsMatch((string) sourceValue))
                        {
                            // Time-only text is joined to today's date. For example "14:30"
                            // becomes today at 14:30.
                            retVal = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd' '") + (string) sourceValue);
                            preserveRetVal = true;
                        }
                    }
                }
                else if (targetType == typeof (TimeSpan))
                {
                    if (sourceValue is DateTime)
                    {
                        DateTime temp = (DateTime) sourceValue;
                        // Keeps only the time of day: 14:30 on any date yields 14:30:00.
                        retVal = temp.Subtract(temp.Date);

                        preserveRetVal = true;
                    }
                    else if (sourceValue is string && rgTime.IsMatch((string) sourceValue))
                    {
                        retVal = TimeSpan.Parse((string) sourceValue);
                        preserveRetVal = true;
                    }
                }
                else if (targetType == typeof (bool))
                {
                    if (sourceValue is bool)
                    {
                        retVal = sourceValue;
                        preserveRetVal = true;
                    }
                    else if (sourceValue.GetType().IsNumericType())
                    {
                        // Only a value equal to 1 after rounding gives true. So 0.6 gives true,
                        // while 2 or -1 give false.
                        retVal = Convert.ToInt32(sourceValue).Equals(1);
                        preserveRetVal = true;
                    }
                    else if (sourceValue is string)
                    {
                        // Any string counts as converted, so an unlisted string gets the result of
                        // In and never the type default.
                        retVal = ((string) sourceValue).ToLower().In(new string[] {"true", "t", "yes", "y", "1"});
                        preserveRetVal = true;
                    }
                }
                else if (targetType == typeof (string))
                {
                    if (sourceValue is DateTime)
                    {
                        // DateTime is written in a fixed sortable format, whatever the current
                        // culture.
                        retVal = ((DateTime) sourceValue).ToString("yyyy-MM-dd HH:mm:ss");
                        preserveRetVal = true;
                    }
                    else
                    {
                        retVal = sourceValue.ToString();
                        preserveRetVal = true;
                    }
                }
                else
                {
                    try
                    {
                        // Every exception is swallowed, so unsupported targets fall back to the
                        // default.
                        retVal = Convert.ChangeType(sourceValue, targetType);
                        preserveRetVal = true;
                    }
                    catch (Exception)
                    {
                    } // NOOP
                }
            }

            if (preserveRetVal)
                return retVal;

            // Reached for a null source and for every failed conversion.
            return targetType.GetDefault();
        }
         
        // WorkAround: Decimal.TryParse has a bug when CurrentCurrency is Euro.
        // The workaround is to normalize the currency first and make sure
        // the strings are normalized to decimals.
        private static string NormalizeStrDecimalValue(string decimalValue)
        {
            // Null is treated as zero.
            if (decimalValue == null)
                return "0";

            string normalized = decimalValue;
            // Both separators are mapped to the culture's decimal separator. For example, under a
            // "," culture "2.5" becomes "2,5".
            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
                normalized = normalized.Replace(",",".");
            else
                normalized = normalized.Replace(".", ",");

            return normalized;                                          
        }  
                    
        /// <summary>
        /// All three patterns are anchored only at the start, so trailing text does not stop a
        /// match.
        /// </summary>
        static readonly Regex rgDateTime = new Regex(@"^\d{4}-\d{2}-\d{2}(\sT)\d{2}:\d{2}(:\d{2})?",RegexOptions.Compiled);
            
        static readonly Regex rgDate = new Regex(@"^\d{4}-\d{2}-\d{2}",RegexOptions.Compiled);

        static readonly Regex rgTime = new Regex(@"^\d{2}:\d{2}(:\d{2})?",RegexOptions.Compiled);

        /// <summary>
        /// Null gives default(T). A non-null value of another type throws InvalidCastException from
        /// the cast; for example, a boxed int cast to long.
        /// </summary>
        public static T NullSafeCast<T>(this object value)
        {
            if (value == null)
            {
                return default(T);
            }
            else
            {
                return (T)value;
            }
        }

        /// <summary>
        /// Get a nullable type from a C#type
        /// </summary>
        public static Type GetNullableType(Type type)
        {
            // Callers pass value types, string or types that are already nullable. For any other
            // reference type, MakeGenericType throws ArgumentException, because Nullable<> needs a
            // value type.
            if (Nullable.GetUnderlyingType(type) != null || type == typeof(string)) { return type; }
            return typeof(Nullable<>).MakeGenericType(type);
        }
    }
}
