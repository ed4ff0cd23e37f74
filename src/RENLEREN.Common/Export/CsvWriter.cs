using RENLEREN.Common.Export;
using System;
using System.Data;

namespace RENLEREN.Common.Export {
    /// <summary>
    /// Allows export of DataTable and DataView data to CSV (comma-separated values) format using the ExportableDocument API. For more information about CSV format see http://www.rfc-editor.org/rfc/rfc4180.txt. Do not use this class to export to Excel (XLS) format; just using XLS as the file extension does not make the output an Excel file.
    /// </summary>
    public class CsvWriter : ExportableDocumentBase, IExportableDocument {
        /// <summary>
        /// Determinates if the column names will be exported
        /// </summary>
        public bool ExportColumnNames { get; set; }


        /// <summary>
        /// Exports the given DataTable to a CSV file.
        /// </summary>
        /// <param name="dataTable">The DataTable containing the data to be exported.</param>
        public void ExportDataTable(DataTable dataTable) {
            // Columns are built from the table only when none were set. Later calls reuse them,
            // even for a different table.
            if (Columns == null) {
                Columns = new ExportableColumnCollection(dataTable.Columns);
            }
            try {
                this.Open();
                var row = new ExportableRow(this);

                // The header uses column names, not captions, and only visible columns.
                if (ExportColumnNames) {
                    //Exporta os nomes das colunas
                    string LinhaAtual = "";
                    foreach (var column in Columns) {
                        if (column.Visible) { // Only export visible columns
                            LinhaAtual += column.Name + ";";
                        }
                    }
                    this.WriteLine(LinhaAtual.TrimEnd(new char[] { ';' }));
                }
                // Exporta as linhas de dados
                foreach (DataRow dataRow in dataTable.Rows) {
                    // The same row object is reused, and Clear after each write keeps values from
                    // carrying into the next row.
                    row.Fill(dataRow.ItemArray);
                    this.WriteLine(row);
                    row.Clear();
                }
            } catch (Exception) {
                throw;
            } finally {
                this.Close();
            }
        }

        /// <summary>
        /// Fields are separated by ';' and never quoted, so a ';' inside a value becomes a space to
        /// keep the column count. Null and DBNull become empty fields.
        /// </summary>
        public void WriteLine(ExportableRow row) {
            string strLine = "";
            for (int i = 0; i < Columns.Count; i++) {
                ExportableColumn column = Columns[i];
                if (column.Visible) {
                    object val = row[column.Name].Value;

                    if (Convert.IsDBNull(val) || val == null) {
                        strLine += ";"; //Coloca um separar vazio.
                    } else {
                        if (!string.IsNullOrEmpty(column.Mask)) {
                            //Formatar o valor de acordo com a máscara da coluna.
                            string result = "";
                            try {
                                // Mask is a composite format such as "{0:N2}" and is applied with
                                // the current culture. On a format error, the plain ToString value
                                // is written and the error logged.
                                result = string.Format(column.Mask, val).Replace(";", " ") + ";";
                            } catch (Exception ex) {
                                result = val.ToString().Replace(";", " ") + ";";
                                if (LogProvider.LogAtual != null) {
                                    LogProvider.LogAtual.AddMensagem(string.Format("Erro na exportação para CSV. Não foi possível formatar o valor \"{0}\" da coluna \"{1}\" com a máscara \"{2}\": {3}", val, column.Name, column.Mask, ex.ToString()), TipoMensagemLog.ERROR);
                                }
                            }
                            strLine += result;
                        } else {
                            strLine += val.ToString().Replace(";", " ") + ";";
                        }
                    }//fim if val is null
                }//fim if viisible
            }// fim for columns

            // Drops the trailing ';'. Example: values 1, null and "a;b" build "1;;a b;", which is
            // written as "1;;a b".
            this.WriteLine(strLine.Length > 0 ? strLine.Remove(strLine.Length - 1) : strLine);
        }
    }
}
