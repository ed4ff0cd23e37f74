/*
 * Extends a value/display item with a list of child items so that a tree can be nested to any
 * depth.
 */
using System;
using System.Collections.Generic;
using RENLEREN.Common.Helpers;

namespace RENLEREN.Common.Types
{
    /// <summary>
    /// Utilizado para construção de treeview hierárquico
    /// </summary>
    public class TreeViewHierarchicalItemValue : ValueDisplayItem
    {
        /// <summary>
        /// Filhos do item
        /// </summary>

        public List<TreeViewHierarchicalItemValue> Childs { get; set; }

        public override bool Equals(object obj)
        {
            return ComparerHelper.Equals(this, obj, ComparerHelperOptions.None);
        }

        public TreeViewHierarchicalItemValue() { }

        /// <summary>
        /// Takes value before display, while the base constructor takes display first, so the
        /// arguments are swapped when passed on.
        /// </summary>
        public TreeViewHierarchicalItemValue(object value, string display)
            : base(display, value)
        { }

        /// <summary>
        /// Folds in each child's hash with * 7 in list order. This recurses through grandchildren,
        /// and a null Childs adds nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            if (Childs != null)
                foreach (TreeViewHierarchicalItemValue item in Childs)
                    hashCode = (hashCode * 7) + item.GetHashCode();

            return hashCode;
        }
    }
}
