namespace RENLEREN.Common.Export {
    /// <summary>
    /// Represents an individual cell, made up of a value and a column of a given row.
    /// </summary>
    public class ExportableCell {
        /// <summary>
        /// The column the cell is part of
        /// </summary>
        public ExportableColumn Column { get; set; }
        /// <summary>
        /// The row the cell appears on
        /// </summary>
        public ExportableRow Row { get; set; }
        /// <summary>
        /// The column name the cell is part of
        /// </summary>
        public string ColumnName { get; set; }
        /// <summary>
        /// The value of the cell
        /// </summary>
        public object Value { get; set; }

        public ExportableCell() {
        }
        /// <summary>
        /// Leaves ColumnName unset; ExportableRow assigns it.
        /// </summary>
        public ExportableCell(ExportableRow row, ExportableColumn column) {
            Row = row;
            Column = column;
        }

        /// <summary>
        /// Returns null, not an empty string, when Value is null.
        /// </summary>
        public override string ToString() {
            if (Value == null) {
                return null;
            }
            return Value.ToString();
        }
    }
}
