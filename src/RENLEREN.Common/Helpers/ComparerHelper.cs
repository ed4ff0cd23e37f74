/*
 * Deep structural comparison of two object graphs. Equals is the entry point, and PrivateEquals
 * does the recursion. PrivateEquals first rejects a null on one side only and differing runtime
 * types. It then compares simple types by value, lists item by item in order, and dictionaries by
 * looking up each key of the first in the second. Any other object is compared over its public
 * instance properties. Property values are read through GetPropertyValue, so an object can supply
 * them itself, and properties marked with CompareIgnoreAttribute can be skipped. When
 * DebugLogEnabled is set, mismatches and compared property values are logged, indented by
 * recursion depth.
 */
using RENLEREN.Common.Improvements;
using System.Reflection;
using RENLEREN.Common.Attributes;
using RENLEREN.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace RENLEREN.Common.Helpers
{
    public class ComparerHelper
    {
        /// <summary>
        /// Global switch read by Equals and WriteDebugLine; being static, it affects every
        /// comparison in the process.
        /// </summary>
        public static bool DebugLogEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Auto-flush is turned off for the whole comparison so the many debug lines are not
        /// flushed one at a time, then turned back on. The flag is checked separately before and
        /// after, so changing it while a comparison runs would leave the two calls unbalanced.
        /// </summary>
        public static bool Equals(object objA, object objB, ComparerHelperOptions options = ComparerHelperOptions.None)
        {
            if (DebugLogEnabled)
            {
                LogManager.SetAutoFlush(false);
            }

            bool result = PrivateEquals(objA, objB, 0, options);

            if (DebugLogEnabled)
            {
                LogManager.SetAutoFlush(true);
            }

            return result;
        }

        /// <summary>
        /// identLevel is the recursion depth and is used only for log indentation; options pass
        /// unchanged to every nested call.
        /// </summary>
        private static bool PrivateEquals(object objA, object objB, int identLevel, ComparerHelperOptions options = ComparerHelperOptions.None)
        {
            // A null on exactly one side is a mismatch; both null counts as equal.
            if ((objA == null && objB != null) || (objA != null && objB == null))
            {
                WriteDebugLine(identLevel, String.Format("NotEquals: {0} != {1}", objA, objB));
                return ReturnFalse();
            }
            else if (objA == null && objB == null)
            {
                return true;
            }

            // Runtime types must match exactly, so a base-class instance and a derived one never
            // compare equal, even with identical property values.
            if (objA.GetType() != objB.GetType())
            {
                WriteDebugLine(identLevel, String.Format("Type is NotEquals: {0} != {1}", objA.GetType(), objB.GetType()));
                return ReturnFalse();
            }

            // Simple types end the recursion here through Object.Equals, which uses the type's own
            // Equals override.
            if (objA.GetType().IsSimpleType())
            {
                if (!Object.Equals(objA, objB))
                {
                    WriteDebugLine(identLevel, String.Format("Value is NotEquals: {0} != {1}", objA, objB));
                    return ReturnFalse();
                }

                return true;
            }

            Type type = objA.GetType();

            Type interfaceTypeDictionary = type.GetInterface("IDictionary", true);

            // Lists are compared in order, so [1,2] and [2,1] differ at index 0. The IList check
            // comes before IDictionary, so a type implementing both is treated as a list.
            if (type.GetInterface("IList", true) != null)
            {
                IList itemsA = (IList)objA;
                IList itemsB = (IList)objB;
                if (itemsA.Count != itemsB.Count)
                {
                    WriteDebugLine(identLevel, String.Format("Count is not equals: {0} != {1}", itemsA.Count, itemsB.Count));
                    return ReturnFalse();
                }
                else
                {
                    for (int i = 0; i < itemsA.Count; i++)
                    {
                        if (!PrivateEquals(itemsA[i], itemsB[i], identLevel + 1, options))
                        {
                            return ReturnFalse();
                        }
                    }
                }
            }
            else if (interfaceTypeDictionary != null)
            {
                IDictionary dictionaryA = (IDictionary)objA;
                IDictionary dictionaryB = (IDictionary)objB;

                if (dictionaryA.Count != dictionaryB.Count)
                {
                    WriteDebugLine(identLevel, String.Format("Count is not equals: {0} != {1}", dictionaryA.Count, dictionaryB.Count));
                    return ReturnFalse();
                }

                // Values are looked up in B using A's keys, so the order of entries does not
                // matter.
                foreach (DictionaryEntry item in dictionaryA)
                {
                    if (!PrivateEquals(dictionaryA[item.Key], dictionaryB[item.Key], identLevel + 1, options))
                    {
                        return ReturnFalse();
                    }
                }
            }
            else if (type == typeof(System.Array))
            {
                System.Array arrayA = (System.Array)objA;
                System.Array arrayB = (System.Array)objB;
                if (arrayA.Length != arrayB.Length)
                {
                    WriteDebugLine(identLevel, String.Format("Array length is not equals: {0} != {1}", arrayA.Length, arrayB.Length));
                    return ReturnFalse();
                }
                else
                {
                    for (int i = 0; i < arrayA.Length; i++)
                    {
                        // Each element of A only has to occur somewhere in B. Order is ignored,
                        // and items are matched with Array.IndexOf's default equality instead of
                        // by recursion.
                        if (Array.IndexOf(arrayB, arrayA.GetValue(i)) == -1)
                        {
                            WriteDebugLine(identLevel, String.Format("Array item is not equals at position {0}", i));
                            return ReturnFalse();
                        }
                    }
                }
            }
            else
            {
                // ignore is reassigned for every property before it is used, so no value carries
                // over from one property to the next.
                bool ignore = false;
                foreach (var property in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    try
                    {
                        var attributes = property.GetCustomAttributes(typeof(CompareIgnoreAttribute), false);

                        if (attributes.Length > 0)
                        {
                            ignore = ((CompareIgnoreAttribute)attributes[0]).Ignore;
                        }
                        else
                        {
                            ignore = false;
                        }
                    }
                    catch (FileLoadException ex)
                    {
                        // Reading attributes can fail when an assembly they depend on cannot be
                        // loaded. The error is logged and the property is skipped instead of
                        // failing the whole comparison.
                        LogManager.EnterException(ex);
                        ignore = true;
                    }

                    if (!ignore)
                    {
                        object valueA = GetPropertyValue(objA, property);
                        object valueB = GetPropertyValue(objB, property);
                        WriteDebugLine(identLevel, String.Format("Value of [A] '{0}'.{1} = {2}", objA, property.Name, valueA));
                        WriteDebugLine(identLevel, String.Format("Value of [B] '{0}'.{1} = {2}", objB, property.Name, valueB));

                        // A property is compared by value when its declared type, or the runtime
                        // type of either value, is simple. For example, an object-typed property
                        // holding 5 on both sides is compared here and not recursed into.
                        if ((property.PropertyType.IsSimpleType() == true) ||
                            (valueA != null && valueA.GetType().IsSimpleType() == true) ||
                            (valueB != null && valueB.GetType().IsSimpleType() == true))
                        {
                            // With StringNullOrEmptyAreEquals, null is mapped to the empty string
                            // first, so null vs "" is equal while null vs "a" is not.
                            if (property.PropertyType == typeof(string) && options.HasFlag(ComparerHelperOptions.StringNullOrEmptyAreEquals))
                            {
                                if (!Object.Equals((valueA ?? string.Empty), (valueB ?? string.Empty)))
                                {
                                    WriteDebugLine(identLevel, String.Format("Value of '{0}' property is not equals: {1} != {2}", property.Name, valueA, valueB));
                                    return ReturnFalse();
                                }
                            }
                            else
                            {
                                // Without that option, a null on one side only is a mismatch even
                                // for strings.
                                if ((valueA != null && valueB == null) || (valueB != null && valueA == null))
                                {
                                    WriteDebugLine(identLevel, String.Format("Value of '{0}' property is not equals: {1} != {2}", property.Name, valueA, valueB));
                                    return ReturnFalse();
                                }
                                else if (!Object.Equals(valueA, valueB))
                                {
                                    WriteDebugLine(identLevel, String.Format("Value of '{0}' property is not equals: {1} != {2}", property.Name, valueA, valueB));
                                    return ReturnFalse();
                                }
                            }
                        }
                        else
                        {
                            // Complex values recurse one level deeper, which repeats the null and
                            // type checks on those values.
                            if (!PrivateEquals(valueA, valueB, identLevel + 1, options))
                            {
                                return ReturnFalse();
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Prefixes four dashes per depth level, so level 2 gives eight dashes. The same line goes
        /// to LogManager and to Trace listeners.
        /// </summary>
        private static void WriteDebugLine(int identLevel, string message)
        {
            if (DebugLogEnabled)
            {
                LogManager.Debug((new string('-', (identLevel * 4)) + message));
                System.Diagnostics.Trace.WriteLine((new string('-', (identLevel * 4)) + message));
            }
        }

        private static bool ReturnFalse()
        {
            return false;
        }

        /// <summary>
        /// An instance implementing IGetPropertyValueSupport can supply the value by property name.
        /// When it reports handled as false, the value is read by reflection.
        /// </summary>
        private static object GetPropertyValue(object instance, System.Reflection.PropertyInfo property)
        {
            if (instance is IGetPropertyValueSupport)
            {
                bool handled;
                object value = ((IGetPropertyValueSupport)instance).GetPropertyValue(property.Name, out handled);
                if (handled)
                {
                    return value;
                }
            }
            return property.GetValue(instance);
        }

        /// <summary>
        /// Write-side counterpart of GetPropertyValue: the instance may handle the assignment
        /// itself, otherwise the reflection setter is used.
        /// </summary>
        private static void SetPropertyValue(object instance, System.Reflection.PropertyInfo property, object value)
        {
            if (instance is ISetPropertyValueSupport)
            {
                bool handled;
                ((ISetPropertyValueSupport)instance).SetPropertyValue(property.Name, value, out handled);
                if (handled)
                {
                    return;
                }
            }
            property.SetValue(instance, value);
        }
    }
}
