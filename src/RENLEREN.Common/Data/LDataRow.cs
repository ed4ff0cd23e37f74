/*
 * One row of an LDataTable, holding an object array sized to the table's column count when the row
 * is created; values are read and written by position, or by a name that the owning table turns
 * into a position.
 */
using System.Collections.Generic;
using System.Linq;
using RENLEREN.Common;
using RENLEREN.Common.Attributes;

namespace RENLEREN.Common.Data
{
    public class LDataRow
    {
        private object[] _values;

        public LDataTable Table { get; private set; }

        internal LDataRow(LDataTable table)
        {
            this.Table = table;

            this._values = new object[table.ColumnCount];
        }

        #region Indexers
        /// <summary>
        /// The name lookup passes throwIfNotFound as true, so an unknown or differently cased name
        /// throws ArgumentOutOfRangeException instead of indexing with -1.
        /// </summary>
        public object this[string columnName]
        {
            get
            {
                return this._values[this.Table.GetColumnIndex(columnName, true)];
            }

            set
            {
                this._values[this.Table.GetColumnIndex(columnName, true)] = value;
            }
        }

        public object this[int columnIndex]
        {
            get { return this._values[columnIndex]; }
            set { this._values[columnIndex] = value; }
        }
        #endregion

        #region Manipulation methods
        public void Remove()
        {
            // Removal goes through the owning table's Rows list; LDataRow does not override
            // Equals, so the list matches this exact instance.
            this.Table.Rows.Remove(this);
        }

        public void ClearValues()
        {
            // A new array replaces the old one, so an array obtained earlier from GetValues keeps
            // the old values.
            this._values = new object[this.Table.ColumnCount];
        }

        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> values = new Dictionary<string, object>();

            for (int i = 0; i < this.Table.ColumnCount; i++)
            {
                // Keys come from the table's column names, which SetColumnNames keeps unique, so
                // Add does not meet a duplicate key.
                values.Add(this.Table.GetColumnName(i), this[i]);
            }

            return values;
        }

        public object[] GetValues()
        {
            // The live backing array is returned, so writing into it changes the row.
            return this._values;
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", this._values) + "}";
        }
        #endregion
    }
}
