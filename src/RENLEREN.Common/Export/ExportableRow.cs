using System;
using System.Collections.Generic;
using System.Linq;
namespace RENLEREN.Common.Export {
    /// <summary>
    /// Represents a Row of data in columns.
    /// </summary>
    public class ExportableRow {
        /// <summary>
        /// Returns the owner of the row
        /// </summary>
        public IExportableDocument Owner {
            get;
            private set;
        }
        /// <summary>
        /// Owner.Columns must be set before construction. Column names must be unique, or Add
        /// throws. One cell per column is created here and kept for the row's lifetime.
        /// </summary>
        public ExportableRow(IExportableDocument owner) {
            this.Owner = owner;
            this.rowValues = new Dictionary<string, ExportableCell>(Owner.Columns.Count);
            foreach (var column in this.Owner.Columns) {
                this.rowValues.Add(column.Name, new ExportableCell(this, column) { ColumnName = column.Name, Value = null });
            }
        }
        /// <summary>
        /// Unknown names throw KeyNotFoundException. The setters replace the cell object itself.
        /// </summary>
        public ExportableCell this[string columnName] {
            get {
                return this.rowValues[columnName];
            }
            set {
                this.rowValues[columnName] = value;
            }
        }
        public ExportableCell this[ExportableColumn column] {
            get {
                return this.rowValues[column.Name];
            }
            set {
                this.rowValues[column.Name] = value;
            }
        }
        /// <summary>
        /// The position refers to the order of Owner.Columns.
        /// </summary>
        public ExportableCell this[int index] {
            get {
                return this.rowValues[Owner.Columns[index].Name];
            }
            set {
                this.rowValues[Owner.Columns[index].Name] = value;
            }
        }
        /// <summary>
        /// Returns an array of cells ordered by index.
        /// </summary>
        /// <returns></returns>
        public object[] GetValues() {
            // Returns the ExportableCell objects, not their values.
            return this.rowValues.Values.ToArray();
        }
        /// <summary>
        /// Clears the  row
        /// </summary>
        public void Clear() {
            // Only values are reset; the cell objects stay, so the row can be reused.
            foreach (var key in rowValues) {
                this.rowValues[key.Key].Value = null;
            }
        }
        /// <summary>
        /// Fills the values of the row usinga an aray of values.
        /// </summary>
        /// <param name="values"></param>
        public void Fill(object[] values) {
            // values[i] goes to Owner.Columns[i]. A longer array throws, and a shorter one leaves
            // the trailing cells unchanged.
            for (int i = 0; i < values.Length; i++) {
                this[i].Value = values[i];
            }
        }
        Dictionary<string, ExportableCell> rowValues;
    }
}
