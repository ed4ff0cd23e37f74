/*
 * Holds type checks. A type counts as simple when it is primitive, any value type, string,
 * Nullable<> or named "Byte[]".
 */
namespace System.Reflection
{
    public static class ExtensionMethods
    {
        public static bool IsNullable(this Type t)
        {
            return t.IsGenericType
                && t.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public static bool IsSimpleType(this Type t)
        {
            return t.IsPrimitive
                   || t.IsValueType
                   || t.Equals(typeof(String))
                   || t.IsNullable()
                   || t.Name.Equals("Byte[]");
        }
    }
}
