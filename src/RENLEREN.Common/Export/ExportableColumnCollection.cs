using System;
using System.Collections.Generic;
using System.Data;

namespace RENLEREN.Common.Export {
    /// <summary>
    /// Represents a collection of ExportableColumns
    /// </summary>
    public class ExportableColumnCollection : IList<ExportableColumn> {
        /// <summary>
        /// Wraps a List and keeps, after every add, insert or remove, each column's Index equal to
        /// its position and VisibleIndex numbering only the visible columns in order.
        /// </summary>
        public ExportableColumnCollection() {
            this.list = new List<ExportableColumn>();
        }
        public ExportableColumnCollection(int capacity) {
            this.list = new List<ExportableColumn>(capacity);
        }
        /// <summary>
        /// Creates a new collection and fills it with columns given.
        /// </summary>
        /// <param name="dataColumns"></param>
        public ExportableColumnCollection(DataColumnCollection dataColumns) {
            int count = dataColumns.Count;
            // Sizing the list to the source column count up front avoids regrowth while copying.
            this.list = new List<ExportableColumn>(count);// Iniciar a lista com o tamanho correto melhora a performance
            for (int i = 0; i < count; i++) {
                var col = new ExportableColumn(dataColumns[i]);
                this.list.Add(col);
            }
            // Indexes are assigned once after all columns are added, not on each Add.
            this.fillIndexes();
        }

        #region IList<ExportableColumn> Members

        public int IndexOf(ExportableColumn item) {
            return this.list.IndexOf(item);
        }

        public void Insert(int index, ExportableColumn item) {
            this.list.Insert(index, item);
            // Renumbering after the insert shifts Index and VisibleIndex of every later column.
            this.fillIndexes();
        }

        public void RemoveAt(int index) {
            this.list.RemoveAt(index);
            this.fillIndexes();
        }

        /// <summary>
        /// Returns a column given its index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ExportableColumn this[int index] {
            get {
                return this.list[index];
            }
            set {
                this.list[index] = value;
            }
        }

        /// <summary>
        /// Back a column given its name.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public ExportableColumn this[string columnName] {
            get {
                // Returns the first column whose Name equals the given name (ordinal,
                // case-sensitive), or null when none matches.
                return this.list.Find(x => x.Name == columnName);
            }
            set {
                // Only replaces an existing column, the first one with that name; an unknown name
                // is silently ignored.
                var current = this[columnName];
                if (current != null) {
                    this.list[this.list.IndexOf(current)] = value;
                }
            }
        }

        #endregion

        #region ICollection<ExportableColumn> Members

        /// <summary>
        /// Adds a new column.
        /// </summary>
        /// <param name="item"></param>
        public void Add(ExportableColumn item) {
            this.list.Add(item);
            fillIndexes();
        }

        public void Clear() {
            // With no columns left there is nothing to renumber.
            this.list.Clear();
        }

        /// <summary>
        /// Retuns true if the column is part of the colleciton.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(ExportableColumn item) {
            return this.list.Contains(item);
        }

        public void CopyTo(ExportableColumn[] array, int arrayIndex) {
            this.list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns the number of elments
        /// </summary>
        public int Count {
            get {
                return this.list.Count;
            }
        }

        public bool IsReadOnly {
            get {
                return false;
            }
        }

        /// <summary>
        /// Removes a given column from the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(ExportableColumn item) {
            var ret = this.list.Remove(item);
            // Renumbering runs even when the item was not found, which leaves the indexes as they
            // were.
            this.fillIndexes();
            return ret;
        }

        #endregion

        #region IEnumerable<ExportableColumn> Members

        public IEnumerator<ExportableColumn> GetEnumerator() {
            return this.list.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.list.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Example: visibility [true, false, true] gives Index 0, 1, 2 and VisibleIndex 0,
        /// unchanged, 1. Hidden columns keep whatever VisibleIndex they had before.
        /// </summary>
        private void fillIndexes() {
            int index = 0;
            for (int i = 0; i < this.Count; i++) {
                if (this[i].Visible) {
                    this[i].VisibleIndex = index;
                    index++;
                }
                this[i].Index = i;
            }
        }

        private List<ExportableColumn> list;

    }
}
