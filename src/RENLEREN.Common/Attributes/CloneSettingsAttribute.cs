/*
 * Marks a property with whether it takes part in cloning and whether its value is copied by value
 * or by reference; the parameterless form means clonable and copied by value.
 */
using System;

namespace RENLEREN.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class CloneSettingsAttribute : Attribute
    {
        public bool Clonable { get; set; }
        public CloneType ValueType { get; set; }

        public CloneSettingsAttribute() : this(CloneType.ByVal)
        {
        }

        public CloneSettingsAttribute(CloneType valueType)
        {
            this.ValueType = valueType;
            this.Clonable = true;
        }

        /// <summary>
        /// ValueType is not set here, so it stays at CloneType.ByVal, the enum's zero value.
        /// </summary>
        public CloneSettingsAttribute(bool clonable)
        {
            this.Clonable = clonable;
        }
    }
}
