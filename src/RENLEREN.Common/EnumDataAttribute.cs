using System;
namespace RENLEREN.Common
{
    /// <summary>Atributo que define o valor/descrição de um elemento de uma Enum</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class EnumDataAttribute : Attribute {

        /// <summary>Get o Value do elemento da Enum</summary>
        public object Value { get; set; }

        /// <summary>Get Description do elemento da Enum</summary>
        public string Description { get; set; }

        // constructor 
        // takes enum value and description

        /// <summary>Cria um atributo para um elemento de Enum</summary>
        /// <param name="value">O Value do elemento da Enum</param>
        public EnumDataAttribute(object value)
            : this(value, null) {
        }

        /// <summary>Cria um atributo para um elemento de Enum</summary>
        /// <param name="value">O Value do elemento da Enum</param>
        /// <param name="description">Description do elemento da Enum</param>
        public EnumDataAttribute(object value, string description) {
            // set properties
            Value = value;
            // Description stays null when the one-argument constructor is used. AllowMultiple lets
            // one enum field carry several of these attributes, so code reading them must handle
            // more than one.
            Description = description;
        }
    }
}
