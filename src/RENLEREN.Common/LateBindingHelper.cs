/*
 * Wraps one object and its Type so that members can be called by name at runtime through
 * reflection. The constructors either load an assembly and create an instance, or adopt a supplied
 * object, and every later call works on that stored pair. Method and property results can be
 * wrapped in a new helper to walk an object graph. LateBindingParameterBuilder collects types and
 * values in matching order for exact overload selection. PropertyRelevantInfo captures one
 * property's value, attributes and type flags and checks its string form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RENLEREN.Common
{                                                                    
    public class LateBindingHelper : BaseObject
    {
        /// <summary>
        /// Starts as a plain System.Object so that the single-object constructor, given null, takes
        /// typeof(object) from it and wraps a fresh System.Object instead.
        /// </summary>
        private object originalObject  = new object();
        private Type originalType;
        private LateBindingParameterBuilder parameterBuilder = new LateBindingParameterBuilder();

        public LateBindingParameterBuilder ParameterBuilder
        {
            get { return parameterBuilder; }
            set { parameterBuilder = value; }
        }

        /// <summary>
        /// Loads the assembly by name and creates the instance through the type's public
        /// parameterless constructor; if the type name is not found, GetType returns null and
        /// CreateInstance throws.
        /// </summary>
        public LateBindingHelper(string pAssemblyRef, string pTypeFullName)
        {
            Assembly assembly = Assembly.Load(pAssemblyRef);
            this.originalType = assembly.GetType(pTypeFullName);
            this.originalObject = Activator.CreateInstance(originalType);
        }

        /// <summary>
        /// Loads the assembly from a file path; pNamespace must be the full type name, and the
        /// constructor is chosen to fit the runtime types of pConstructorArgs.
        /// </summary>
        public LateBindingHelper(string pPathOfAssembly, string pNamespace, params object[] pConstructorArgs)
        {
            Assembly dll = Assembly.LoadFrom(pPathOfAssembly);
            this.originalType = dll.GetType(pNamespace);
            this.originalObject = Activator.CreateInstance(originalType, pConstructorArgs);
        }

        public LateBindingHelper(object pOriginalObject)
        {
            this.originalType = (pOriginalObject ?? this.originalObject).GetType();
            if (pOriginalObject == null)
            {
                this.originalObject = Activator.CreateInstance(originalType);
            }
            else
            {
                this.originalObject = pOriginalObject;
            }
        }               
         
        public object ExecuteMethod(string pMethodName)
        {
            // Finds a parameterless method of any visibility, instance or static; for a static
            // method the stored instance is ignored.
            return originalType.InvokeMember(pMethodName,
                        BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                        null,
                        originalObject,
                        new object[] { });
        }
        public object ExecuteMethod(string pMethodName, params object[] args)
        {
            MethodInfo methodInfo;
            try
            {
                // Looks the method up by name alone; this works only when exactly one method of
                // that name matches the flags, and the arguments are then passed to it as given.
                methodInfo = originalType.GetMethod(pMethodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
            }
            catch (AmbiguousMatchException)
            {
                // Método sobrecarregado: o binder escolhe a sobrecarga pelos argumentos
                return originalType.InvokeMember(pMethodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, originalObject, args);
            }
            if (methodInfo == null)
                methodInfo = originalType.GetMethod(pMethodName);

            return methodInfo.Invoke(originalObject, args);                 
        }
        public object ExecuteMethod(string pMethodName, LateBindingParameterBuilder pParameters)
        {
            // Selects the public overload whose parameter types equal the builder's types in
            // order, so a method taking (string, int) needs SetParameter(typeof(string), ...)
            // before SetParameter(typeof(int), ...).
            var method = originalType.GetMethod(pMethodName, pParameters.GetParameterTypes());
            return method.Invoke(originalObject, pParameters.GetParameterValues());
        }


        public bool MethodExist(string pMethodName)
        {
            // Uses the same flags as ExecuteMethod, so static and non-public methods count; the
            // name comparison ignores case, so "tostring" finds ToString.
            BindingFlags methodFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
            MethodInfo[] methodInfos = this.originalType.GetMethods(methodFlags);

            foreach (MethodInfo methodInfo in methodInfos)
            {
                if (methodInfo.Name.Equals(pMethodName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }


        public void SetPropertyValue(string pPropertyName, object pValue)
        {
            // Tries the property declared on the type itself first: when a derived class hides an
            // inherited property with new, the lookup that includes inherited members would find
            // two and throw AmbiguousMatchException.
            var property = originalType.GetProperty(pPropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);

            // Falls back to public properties inherited from base types; the property must exist
            // and have a setter.
            if (property == null)
                property = originalType.GetProperty(pPropertyName, BindingFlags.Instance | BindingFlags.Public);

            property.SetValue(this.originalObject, pValue, null);
        }

        public object GetPropertyValue(string pPropertyName)
        {
            // The info is built right here, so its Value is the property's current value; null
            // means either that no such public instance property exists or that its value is null.
            using (PropertyRelevantInfo propInfo = GetProperty(pPropertyName))
            {
                if (propInfo != null)
                    return propInfo.Value;
                return null;
            }
        }     
        
        public PropertyRelevantInfo GetProperty(string pPropertyName)
        {
            var pInfo = originalType.GetProperty(pPropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);

            if (pInfo == null)
                pInfo = originalType.GetProperty(pPropertyName, BindingFlags.Instance | BindingFlags.Public);

            if (pInfo != null)
                return new PropertyRelevantInfo(this.originalObject, pInfo);

            return null;
        }

        public List<PropertyRelevantInfo> GetProperties()
        {
            List<PropertyRelevantInfo> refPropertyInfos = new List<PropertyRelevantInfo>();

            // Lists only properties declared on the wrapped type itself, not inherited ones; each
            // getter is called here, so one that throws stops the whole list.
            var pInfos = originalType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            foreach (var item in pInfos)
                refPropertyInfos.Add(new PropertyRelevantInfo(this.originalObject, item));

            return refPropertyInfos;
        }

        public object GetObject()
        {
            return this.originalObject;
        }

        public LateBindingHelper GetPropertyAsLateBinding(string pMemberName)
        {
            // A null property value yields a helper around a new System.Object, through the
            // constructor's null case.
            return new LateBindingHelper(GetPropertyValue(pMemberName));
        }

        public LateBindingHelper GetMemberAsLateBinding(string pMemberName)
        {
            return new LateBindingHelper(ExecuteMethod(pMemberName));
        }
        public LateBindingHelper GetMemberAsLateBinding(string pMemberName, params object[] args)
        {
            return new LateBindingHelper(ExecuteMethod(pMemberName, args));
        }
        public LateBindingHelper GetMemberAsLateBinding(string pMemberName, LateBindingParameterBuilder pParameters)
        {
            return new LateBindingHelper(ExecuteMethod(pMemberName, pParameters));
        }

        public Type GetObjectType()
        {
            return this.originalType;
        }

        public static Type GetType(string pNomeDLL, string pNomeClasse)
        {
            Assembly assembly = Assembly.Load(pNomeDLL);
            return assembly.GetType(pNomeClasse);
        }
        

        public static T GetAttribute<T>(object instanceOfObject) where T : class
        {
            if (instanceOfObject == null) return null;

            return instanceOfObject.GetType().GetCustomAttributes(typeof(T), true).FirstOrDefault() as T;
        }

        /// <summary>
        /// C#.NET - Retrieving The Value Of A Property At Runtime
        /// Scenario:
        /// You are trying to retrieve the value of a particular property from an anonymous 
        /// type whose variable name is known only at runtime.
        /// </summary>
        /// <param name="dataitem">The Anonymous Datatype out of witch we will get some value</param>
        /// <param name="itemkey">Name of the property to read</param>
        public static T GetValueFromAnonymousType<T>(object dataitem, string itemkey)
        {
            // The property must exist and its value must unbox to exactly T: an int property read
            // as long throws InvalidCastException.
            return (T)dataitem.GetType().GetProperty(itemkey).GetValue(dataitem, null);
        }
    }

    /// <summary>
    /// Keeps parameter types and values in two lists filled together, so index i of each belongs to
    /// the same parameter, and the order of calls is the parameter order.
    /// </summary>
    public class LateBindingParameterBuilder : BaseObject
    {
        List<object> parameterValues = new List<object>();
        List<Type> parameterTypes = new List<Type>();

        public void SetParameter(Type pTypeOfParameter, object pParameterValue)
        {
            this.parameterValues.Add(pParameterValue);
            this.parameterTypes.Add(pTypeOfParameter);
        }

        public void SetParameter(string pAssemblyRef, string pNamespace, object pParameterValue)
        {
            Assembly assembly = Assembly.Load(pAssemblyRef);
            this.parameterTypes.Add(assembly.GetType(pNamespace));
            this.parameterValues.Add(pParameterValue);
        }

        public object[] GetParameterValues()
        {
            return this.parameterValues.ToArray();
        }

        public Type[] GetParameterTypes()
        {
            return this.parameterTypes.ToArray();
        }

        public void Clear()
        {
            this.parameterTypes.Clear();
            this.parameterValues.Clear();
        }
    }

 
    /// <summary>
    /// Snapshot of one property of an object: its value, attributes and type flags are fixed at
    /// construction and are not refreshed if the object changes.
    /// </summary>
    public class PropertyRelevantInfo : BaseObject
    {                                                           
        public PropertyRelevantInfo()
        {
        }

        public PropertyRelevantInfo(object typeToExtractValues, PropertyInfo propertyInfo)
        {
            Type valueType = propertyInfo.PropertyType;

            foreach (object attr in propertyInfo.GetCustomAttributes(false))
            {
                this.Attributes.Add(attr);
            }

            this.Value = propertyInfo.GetValue(typeToExtractValues, null);

            // A non-null value replaces the declared type with its runtime type. A property
            // declared as object holding 5 gets ValueType Int32, and an int? holding 5 also
            // becomes Int32 because boxing drops Nullable, so IsNullable is false.
            if (valueType != null && this.Value != null)
                valueType = this.Value.GetType();

            this.Name = propertyInfo.Name;
            this.ValueType = valueType;
            // Nullable means Nullable`1, string or any reference type; complex means a reference
            // type other than string.
            this.IsNullable = valueType.Name.StartsWith("Nullable") || valueType.Equals(typeof(string)) || !valueType.IsValueType;
            this.IsComplexType = !valueType.IsValueType && !valueType.Equals(typeof(string)) && !valueType.Name.StartsWith("Nullable");
            this.IsEnum = valueType.IsEnum;
            // The interface is found by its simple name, ignoring case, which matches the
            // non-generic IList and IDictionary; List<T> and arrays count as lists.
            this.IsList = valueType.GetInterface("IList", true) != null;
            this.IsDictionary = valueType.GetInterface("IDictionary", true) != null;
        }


        private List<Object> attributes = new List<Object>();
        public List<Object> Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        public object Value { get; set; }
        public string Name { get; set; }
        public Type ValueType { get; set; }
        public bool IsNullable { get; set; }
        public bool IsComplexType { get; set; }
        public bool IsList { get; set; }
        public bool IsDictionary { get; set; }
        public bool IsEnum { get; set; }

        public T GetAttribute<T>() where T : class
        {
            foreach (T attr in this.Attributes.OfType<T>())
                return attr;

            return null;
        }

        /// <summary>
        /// Enums go through EnumHelper; other simple values use Convert.ToString under the current
        /// culture; complex values and null give null.
        /// </summary>
        public string GetStringValue()
        {
            if (this.IsEnum)
                return EnumHelper.StringValueOf(this.Value as Enum);
            else if (this.Value != null && !this.IsComplexType)
                return Convert.ToString(this.Value);
            else if (this.Value != null && this.IsComplexType)
                return null;
            else
                return null;
        }

        public bool ValidateFixedLength(int fixedLength)
        {
            string strValue = this.GetStringValue() ?? "";
            return strValue.Length == fixedLength;
        }

        public bool ValidatePattern(string regularExpression)
        {
            string strValue = this.GetStringValue() ?? "";

            // The pattern is wrapped in a group before anchoring, and the result then starts with
            // "(" and ends with ")", so both anchors are always added. "a|b" becomes "^(?:a|b)$",
            // so "ab" no longer matches by its first letter.
            regularExpression = "(?:" + regularExpression + ")";
            if (!regularExpression.StartsWith("^"))
                regularExpression = "^" + regularExpression;

            if (!regularExpression.EndsWith("$"))
                regularExpression = regularExpression + "$";

            return System.Text.RegularExpressions.Regex.IsMatch(strValue, regularExpression, System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        public bool ValidateMinLength(int minLength)
        {
            string strValue = this.GetStringValue() ?? "";
            return strValue.Length >= minLength;
        }

        public bool ValidateMaxLength(int maxLength)
        {
            string strValue = this.GetStringValue() ?? "";
            return strValue.Length <= maxLength;
        }

        public bool ValidateTotalDigits(int totalDigits)
        {
            String sourceString = this.GetStringValue() ?? "";

            // The value must parse as a decimal under the current culture; only digit characters
            // are then counted, so "-12.50" has 4 total digits.
            Decimal val = 0;
            bool tryParseResult = Decimal.TryParse(sourceString, out val);

            if (!tryParseResult)
                return false;

            string clearedSourceString = System.Text.RegularExpressions.Regex.Replace(sourceString, @"[^\d]", "");
            return clearedSourceString.Length == totalDigits;
        }

        public bool IsEvaluated(bool emptyAsNotEvaluated = false)
        {
            // For simple types with emptyAsNotEvaluated, null and "" both count as not set, since
            // Convert.ToString(null) is empty; otherwise only null counts.
            if (!this.IsComplexType && emptyAsNotEvaluated)
                return Convert.ToString(this.Value) == string.Empty ? false : true;
            else
                return this.Value != null;
        }

        public bool ValidateEnumerator(string[] enums)
        {
            string strValue = this.GetStringValue() ?? "";

            // The match is exact and case-sensitive; a null value compares as "", so it passes
            // only if the list contains an empty string.
            return enums.Contains<string>(strValue);
        }
    }
}
