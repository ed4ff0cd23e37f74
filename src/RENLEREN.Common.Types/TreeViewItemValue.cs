using System;
using RENLEREN.Common.Helpers;

namespace RENLEREN.Common.Types
{
    /// <summary>
    /// Utilizado em controles TreeView
    /// </summary>
    public class TreeViewItemValue : ValueDisplayItem
    {
        /// <summary>
        /// Valor do pai do item atual
        /// </summary>
        public object ParentValue { get; set; }

        public override bool Equals(object obj)
        {
            return ComparerHelper.Equals(this, obj, ComparerHelperOptions.None);
        }

        /// <summary>
        /// Retorna o Valor do ParentValue como String
        /// </summary>
        public string ParentValueAsString
        {
            get
            {
                // Returns the same "{?NULL}" marker as ValueAsString. A null parent and a parent
                // whose text is "{?NULL}" therefore read alike.
                if (ParentValue != null)
                    return ParentValue.ToString();
                else
                    return "{?NULL}";
            }
        }

        /// <summary>
        /// Construtor vazio
        /// </summary>
        public TreeViewItemValue() { }

        /// <summary>
        /// Parent comes first and display last, while the base constructor takes display before
        /// value.
        /// </summary>
        public TreeViewItemValue(object parentValue, object value, string display)
            : base(display, value)
        {
            this.ParentValue = parentValue;
        }

        public override int GetHashCode()
        {
            // Example: base hash 100 with a null parent gives 700. A parent adds its own hash.
            return base.GetHashCode() * 7 + (ParentValue == null ? 0 : ParentValue.GetHashCode());
        }
    }
}
