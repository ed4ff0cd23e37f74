/*
 * Adds IDictionary helpers. Setting a key overwrites an existing entry or adds a new one, and
 * removing a missing key does nothing. Reading a missing key returns null, so a missing key looks
 * the same as one whose stored value is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Collections
{
    public static class ExtensionMethods
    {
        public static void SafeSet(this IDictionary that, object key, object value)
        {
            if (that.Contains(key))
            {
                that[key] = value;
            }
            else
            {
                that.Add(key, value);
            }
        }
        public static object SafeGet(this IDictionary that, object key)
        {
            if (that.Contains(key))
            {
                return that[key];
            }
            else
            {
                return null;
            }
        }
        public static void SafeRemove(this IDictionary that, object key)
        {
            if (that.Contains(key))
            {
                that.Remove(key);
            }
        }
    }
}
