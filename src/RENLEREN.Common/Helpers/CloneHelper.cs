/*
 * Deep-copies an object graph by reflection. Arrays, non-generic lists, dictionaries and generic
 * collections are rebuilt element by element. Any other object is created through its
 * parameterless constructor and filled property by property. Nulls and values of simple types are
 * copied as they are, and every other value goes back through Clone. A CloneSettingsAttribute on a
 * property can exclude it or decide whether its value is cloned or shared by reference. Objects
 * implementing IGetPropertyValueSupport or ISetPropertyValueSupport get to answer property reads
 * and writes by name before reflection is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using RENLEREN.Common.Attributes;
using RENLEREN.Common.Improvements;

namespace RENLEREN.Common.Helpers
{
    public class CloneHelper
    {
        public static object Clone(object objToClone)
        {
            Type typeOfCloneObject = objToClone.GetType();

            // FileInfo instances are returned as the same object rather than copied.
            if(typeOfCloneObject == typeof(System.IO.FileInfo))
            {
                return objToClone;
            }

            //Cria a instancia do novo objeto

            object clonedObject = null;

            // Arrays are created empty with the source's element type and length. Every other type
            // needs a public parameterless constructor for Activator.CreateInstance.
            if (objToClone is Array) //Array não Suporta a Classe Activator, esse codigo resolve o problema
            {
                clonedObject = Array.CreateInstance(typeOfCloneObject.GetElementType(), ((Array)objToClone).Length);
            }
            else //Outros Objetos podem serem criados usando o activator de tipo
            {
                clonedObject = Activator.CreateInstance(typeOfCloneObject);
            }

            //Obtem as Interfaces Obrigatorias para Clonagem

            Type typeIList = typeOfCloneObject.GetInterface("IList", true);
            Type typeIDictionary = typeOfCloneObject.GetInterface("IDictionary", true);
            // Interfaces are looked up by name with case ignored. The branches below are tried in
            // the order array, IList, IDictionary, ICollection<T>, and a type implementing several
            // is handled by the earliest one.
            Type typeICollection = typeOfCloneObject.GetInterface("ICollection`1", true); //queueicollection implements : Icollection<T>

            //Clonar de acordo

            if (objToClone is Array)
            {
                // Arrays come before IList even though they implement it, because IList.Add on an
                // array throws NotSupportedException; elements are set by index instead.
                Array originalTypedObj = (Array)objToClone;
                Array typedObjClone = (Array)clonedObject;

                for (int i = 0; i < originalTypedObj.Length; i++)
                {
                    object v = originalTypedObj.GetValue(i);

                    if (v == null || v.GetType().IsSimpleType())
                    {
                        typedObjClone.SetValue(v, i);
                        continue;
                    }

                    typedObjClone.SetValue(Clone(v), i);
                }

                return clonedObject;
            }

            // Items are appended to the newly constructed list in source order, so the clone
            // relies on its constructor leaving the list empty.
            if (typeIList != null)
            {
                IList iListOfOriginalObj = (IList)objToClone;
                IList iListOfCloneObj = (IList)clonedObject;

                for (int i = 0; i < iListOfOriginalObj.Count; i++)
                {
                    if (iListOfOriginalObj[i] == null || iListOfOriginalObj[i].GetType().IsSimpleType())
                    {
                        iListOfCloneObj.Add(iListOfOriginalObj[i]);
                        continue;
                    }

                    iListOfCloneObj.Add(Clone(iListOfOriginalObj[i]));
                }

                return clonedObject;
            }

            if (typeIDictionary != null)
            {
                IDictionary dictionary = (IDictionary)objToClone;
                IDictionary newDictionary = (IDictionary)clonedObject;

                foreach (DictionaryEntry entry in dictionary)
                {
                    object v;

                    if (entry.Value == null || entry.Value.GetType().IsSimpleType())
                    {
                        v = entry.Value;
                    }
                    else
                    {
                        v = Clone(entry.Value);
                    }

                    // Keys are reused as they are; only values are cloned.
                    newDictionary.Add(entry.Key, v);
                }

                return clonedObject;
            }

            if (typeICollection != null)
            {
                var enumerator = ((IEnumerable)objToClone).GetEnumerator();

                // The element type is not known here, so Add is resolved on the ICollection<T>
                // interface and invoked by reflection.
                var method_add = typeICollection.GetMethod("Add");

                while (enumerator.MoveNext())
                {
                    object v = enumerator.Current;
                    method_add.Invoke(clonedObject, new object[] { v == null || v.GetType().IsSimpleType() ? v : Clone(v) });
                }

                return clonedObject;
            }

            //Clonar normalmente tratando atributos simples versus atributos complexos

            foreach (PropertyInfo pInfo in typeOfCloneObject.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty))
            {
                CloneSettingsAttribute cloneSettings;

                // Reading the attribute can throw FileLoadException when an assembly it needs
                // cannot be loaded; such a property is then treated as not clonable and skipped.
                try
                {
                    var attributes = pInfo.GetCustomAttributes(typeof(CloneSettingsAttribute), false);
                    if(attributes.Length > 0)
                    {
                        cloneSettings = (CloneSettingsAttribute)attributes[0];
                    }
                    else
                    {
                        cloneSettings = new CloneSettingsAttribute();
                    }
                }
                catch(System.IO.FileLoadException)
                {
                    //ignore errors for assemblies not loaded
                    cloneSettings = new CloneSettingsAttribute(clonable: false);
                }

                if(!cloneSettings.Clonable)
                    continue;

                var value = GetPropertyValue(objToClone, pInfo);

                // Direct copies go to simple-typed properties, nulls, and object-typed properties
                // that currently hold a simple value. The setter is called only when the fresh
                // instance does not already hold an equal value.
                if (pInfo.PropertyType.IsSimpleType() || value == null || pInfo.PropertyType == typeof(object) && value != null && value.GetType().IsSimpleType())
                {
                    if (pInfo.CanWrite && !Object.Equals(GetPropertyValue(clonedObject, pInfo), value))
                    {
                        SetPropertyValue(clonedObject, pInfo, value);
                    }
                }
                else 
                {
                    // A read-only complex property keeps the instance its constructor created.
                    // With ByVal the source value is cloned, and if that instance is an IList it
                    // is cleared and refilled with the cloned items; otherwise it is left as is.
                    if(!pInfo.CanWrite)
                    {
                        var refValue = GetPropertyValue(clonedObject, pInfo);

                        if (cloneSettings.ValueType == CloneType.ByVal)
                        {
                            var clonedValue = Clone(value);
                            if (refValue is IList)
                            {
                                ((IList)refValue).Clear();
                                foreach (var item in (IList)clonedValue)
                                    ((IList)refValue).Add(item);
                            }
                        }
                    }
                    else
                    {
                        // A writable complex property gets a deep clone under ByVal, and the
                        // source's own reference under any other ValueType.
                        SetPropertyValue(clonedObject, pInfo, cloneSettings.ValueType == CloneType.ByVal ? Clone(value) : value);
                    }
                }
            }
            
            return clonedObject;
        }

        /// <summary>
        /// Asks the instance first through IGetPropertyValueSupport. If the instance reports the
        /// name unsupported, or lacks the interface, PropertyInfo.GetValue is used.
        /// </summary>
        private static object GetPropertyValue(object instance, PropertyInfo property)
        {
            if (instance is IGetPropertyValueSupport)
            {
                bool supported;
                object value = ((IGetPropertyValueSupport)instance).GetPropertyValue(property.Name, out supported);
                if (supported)
                    return value;
            }

            return property.GetValue(instance, null);
        }

        /// <summary>
        /// Follows the same order as GetPropertyValue: the instance's own setter by name first, and
        /// reflection only if it reports the name unsupported.
        /// </summary>
        private static void SetPropertyValue(object instance, PropertyInfo property, object value)
        {
            if (instance is ISetPropertyValueSupport)
            {
                bool supported;
                ((ISetPropertyValueSupport)instance).SetPropertyValue(property.Name, value, out supported);
                if (supported)
                    return;
            }

            property.SetValue(instance, value);
        }
    }
}
