using System;

namespace RENLEREN.Common.Attributes
{
    /// <summary>
    /// Informações sobre como criar o XSD
    /// </summary>
    public class SchemaElementInfoAttribute : Attribute
    {
        /// <summary>
        ///  Uma explicação sobre o elemento (ou classe)
        /// </summary>
        public string Description { get; set; }

        public string Pattern { get; set; }

        public bool Required { get; set; }

        /// <summary>
        /// Every int property stays 0 unless it is set where the attribute is applied. An explicit
        /// 0 cannot be told apart from an unset value.
        /// </summary>
        public int MinLength { get; set; }

        public int MaxLength { get; set; }

        public string Enumerators { get; set; }

        public int MinOccurs { get; set; }

        public int MaxOccurs { get; set; }

        public int FixedLength { get; set; }

        public int TotalDigits { get; set; }

        /// <summary>
        /// Indica se esta propriedade deve ser mapeada como um atributo.
        /// </summary>
        public bool IsAttribute { get; set; }
    }
}
