/*
 * Attribute that marks a property to be skipped when elements are compared; with no arguments
 * Ignore is true, and passing false keeps the property in the comparison.
 */
using System;

namespace RENLEREN.Common.Attributes
{
    /// <summary>
    /// Usado para ignorar comparação de elementos 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class CompareIgnoreAttribute : Attribute
    {
        public bool Ignore { get; set; }

        public CompareIgnoreAttribute() : this(true)
        {
        }

        public CompareIgnoreAttribute(bool ignore)
        {
            this.Ignore = ignore;
        }
    }
}
