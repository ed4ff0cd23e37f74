/*
 * Builds an in-memory table of uniquely named columns and LDataRow objects, usually by draining an
 * IDataReader. The constructor fixes the column names and count through SetColumnNames, and AddRow
 * then creates rows whose value arrays take that count. Rows turn names back into positions
 * through GetColumnIndex. Both consume methods read the column names first, fill one row per
 * record by position, and close the reader when they finish.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace RENLEREN.Common.Data
{
    public class LDataTable
    {
        public int ColumnCount { get; private set; }
        public List<LDataRow> Rows { get; set; } = new List<LDataRow>();
        public bool HasRows => Rows.Count > 0;
        private Dictionary<int, string> ColumnNames { get; set; } = new Dictionary<int, string>();
        private Dictionary<string, int> ColumnIndexes { get; set; } = new Dictionary<string, int>();

        public LDataTable(params string[] columnNames)
        {
            // A table with no columns is rejected, because its rows would get empty value arrays.
            if (columnNames == null || columnNames.Length == 0)
            {
                throw new ArgumentException("É obrigátório informar o nome das colunas.", "columnNames");
            }

            this.SetColumnNames(columnNames);
        }

        public static LDataTable ConsumeDataReader(IDataReader dataReader)
        {
            return ConsumeDataReader(dataReader, -1);
        }

        /// <summary>
        /// A negative limit reads every record. The check runs after the row is added, so a limit
        /// of 0 still returns one row: the first Read makes totalLinhas 1, and 1 &gt;= 0 breaks the
        /// loop. With a limit of 3, the loop stops after the third row without calling Read again.
        /// </summary>
        public static LDataTable ConsumeDataReader(IDataReader dataReader, int limit)
        {
            string[] nomeColunas = new string[dataReader.FieldCount];

            for (int i = 0; i < dataReader.FieldCount; i++)
            {
                nomeColunas[i] = dataReader.GetName(i);
            }

            var table = new LDataTable(nomeColunas);
            int totalLinhas = 0;
            while (dataReader.Read())
            {
                totalLinhas++;

                LDataRow row = table.AddRow();

                for (int i = 0; i < dataReader.FieldCount; i++)
                {
                    row[i] = dataReader.GetValue(i);
                }

                if (limit >= 0 && totalLinhas >= limit)
                {
                    break;
                }
            }

            // The reader is closed here, so the caller cannot read further records or result sets
            // from it.
            dataReader.Close();

            return table;
        }

        /// <summary>
        /// Unlike the synchronous overload, this one has no limit and reads every record; it uses
        /// the synchronous GetValue and Close calls.
        /// </summary>
        public static async Task<LDataTable> ConsumeDataReaderAsync(DbDataReader dataReader)
        {
            string[] nomeColunas = new string[dataReader.FieldCount];
            for (int i = 0; i < dataReader.FieldCount; i++)
            {
                nomeColunas[i] = dataReader.GetName(i);
            }

            var table = new LDataTable(nomeColunas);
            while (await dataReader.ReadAsync())
            {

                LDataRow row = table.AddRow();

                for (int i = 0; i < dataReader.FieldCount; i++)
                {
                    row[i] = dataReader.GetValue(i);
                }
            }

            dataReader.Close();

            return table;
        }

        public LDataRow AddRow()
        {
            LDataRow row = new LDataRow(this);
            Rows.Add(row);

            return row;
        }

        public void ClearRows()
        {
            Rows.Clear();
        }

        public string GetColumnName(int columnIndex)
        {
            return this.GetColumnName(columnIndex, false);
        }

        /// <summary>
        /// An unknown index returns null unless throwIfNotFound is true.
        /// </summary>
        public string GetColumnName(int columnIndex, bool throwIfNotFound)
        {
            if (this.ColumnNames.ContainsKey(columnIndex))
            {
                return this.ColumnNames[columnIndex];
            }

            if (throwIfNotFound)
            {
                throw new ArgumentOutOfRangeException("columnIndex", string.Format("Column index {0} was not found.", columnIndex));
            }

            return null;
        }

        public int GetColumnIndex(string columnName)
        {
            return this.GetColumnIndex(columnName, false);
        }

        /// <summary>
        /// The lookup is case-sensitive because the dictionary uses the default comparer, although
        /// SetColumnNames treats names that differ only in case as clashes. A null name makes
        /// ContainsKey throw ArgumentNullException.
        /// </summary>
        public int GetColumnIndex(string columnName, bool throwIfNotFound)
        {
            if (ColumnIndexes.ContainsKey(columnName))
            {
                return ColumnIndexes[columnName];
            }

            if (throwIfNotFound)
            {
                throw new ArgumentOutOfRangeException("columnName", "Column '" + columnName + "' was not found.");
            }

            return -1;
        }

        /// <summary>
        /// Names come in the dictionary's enumeration order, not sorted by index.
        /// </summary>
        public string[] GetColumnNames()
        {
            return ColumnNames.Values.ToArray();
        }

        /// <summary>
        /// Both maps are rebuilt from scratch, and ColumnCount is set last; rows that already exist
        /// keep arrays of the old length.
        /// </summary>
        protected virtual void SetColumnNames(params string[] columnNames)
        {
            ColumnNames.Clear();
            ColumnIndexes.Clear();

            int i = 0;

            // Makes sure they're unique.
            foreach (string colName in columnNames)
            {
                string actualColumnName = colName;
                int count = 0;
                // A name that clashes, ignoring case, gets suffixes until no clash remains. For
                // example, with "Id", "ID", "id": the second becomes "ID1". The third first picks
                // up "1", giving "id1", which clashes with "ID1", so it picks up "2", giving
                // "id12".
                while (ColumnIndexes.Where(c => c.Key.Equals(actualColumnName, StringComparison.InvariantCultureIgnoreCase)).Any())
                {
                    if (count > 0)
                    {
                        actualColumnName += count.ToString();
                    }

                    count++;
                }

                ColumnNames.Add(i, actualColumnName);
                // A null column name passes the loop above but throws ArgumentNullException here,
                // because a Dictionary key cannot be null.
                ColumnIndexes.Add(actualColumnName, i);
                i++;
            }

            ColumnCount = i;
        }
    }
}
