/*
 * Reads and writes named values in an object's ExtendedData dictionary, where each key is a
 * property name. Every public method except the two pass-through getters first checks that
 * ExtendedData is not null and throws NullReferenceException otherwise. Getters cast the stored
 * object to T, so a stored value of another type throws InvalidCastException. GetOrAdd stores a
 * value the first time a name is requested and returns the stored value on later calls.
 */
using System;
using RENLEREN.Common;

namespace RENLEREN {
    public static class ExensibleExtensions {

        public static void SetExtendedProperty<T>(this IExtensible ext, string propertyName, T value) {
            if (ext.ExtendedData == null)
                throw new NullReferenceException(ext.GetType() + ".ExtendedData não pode ser nulo.");

            if (ext.ExtendedData.ContainsKey(propertyName)) {
                ext.ExtendedData[propertyName] = value;
            } else {
                ext.ExtendedData.Add(propertyName, value);
            }
        }

        /// <summary>
        /// Non-generic form: returns null for a missing name instead of throwing.
        /// </summary>
        public static object GetExtendedProperty(this IExtensible ext, string propertyName) {
            return GetExtendedProperty<object>(ext, propertyName, null);
        }

        public static T GetExtendedProperty<T>(this IExtensible ext, string propertyName) {
            return GetExtendedProperty<T>(ext, propertyName, default(T));
        }


        public static T GetExtendedProperty<T>(this IExtensible ext, string propertyName, T defaultValue) {
            if (ext.ExtendedData == null)
                throw new NullReferenceException(ext.GetType() + ".ExtendedData não pode ser nulo.");

            // A missing name yields defaultValue, while a present name whose stored value is null
            // yields that null.
            return (ext.ExtendedData.ContainsKey(propertyName)) ? (T)ext.ExtendedData[propertyName] : defaultValue;
        }


        public static T GetOrAddExtendedProperty<T>(this IExtensible ext, string propertyName, T value) {
            // Wraps the given value in a lambda so both overloads share one code path; the value
            // is evaluated eagerly even when the name already exists.
            return GetOrAddExtendedProperty(ext, propertyName, (name) => value);
        }

        public static T GetOrAddExtendedProperty<T>(this IExtensible ext, string propertyName, Func<string, T> factory) {
            if (ext.ExtendedData == null)
                throw new NullReferenceException(ext.GetType() + ".ExtendedData não pode ser nulo.");

            if (ext.ExtendedData.ContainsKey(propertyName)) {
                return (T)ext.ExtendedData[propertyName];
            } else {
                // The factory runs only when the name is absent, and it receives the property
                // name.
                T retVal = factory(propertyName);
                ext.ExtendedData.Add(propertyName, retVal);
                return retVal;
            }
        }

        public static bool ExtendedPropertySpecified(this IExtensible ext, string propertyName) {
            if (ext.ExtendedData == null)
                throw new NullReferenceException(ext.GetType() + ".ExtendedData não pode ser nulo.");

            // True even when the stored value is null, which a getter alone cannot tell apart from
            // a missing name.
            return ext.ExtendedData.ContainsKey(propertyName);
        }
    }
}
