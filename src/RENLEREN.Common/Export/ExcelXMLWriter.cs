/*
 * Exports a DataTable as an Excel XML Spreadsheet (SpreadsheetML) workbook with one worksheet.
 * ExportDataTable drives the whole run. Open sends output to a temporary file. Then a fixed
 * preamble, column widths, a header row, one row per DataRow and an optional formula summary row
 * are written. Close copies the temporary file to OutputFileName and swaps the "<Styles />"
 * placeholder line for the styles gathered in the styles dictionary. Styles come from defaults
 * added at the start of the export and from RowStyling and CellStyling handlers, which run only
 * when EnableStyles is true. totalRows counts emitted rows so the summary formulas can reach back
 * over the data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace RENLEREN.Common.Export {
    public class ExcelXMLWriter : ExportableDocumentBase, IExportableDocument {
        #region Events

        /// <summary>
        /// Raised once per data row from WriteRow, before the Row element is written, so a
        /// handler's style can become the row's ss:StyleID.
        /// </summary>
        public event ExcelXMLRowStylingHandler RowStyling;

        /// <summary>
        /// Raised once for each visible cell of a data row; the header and summary rows never raise
        /// it.
        /// </summary>
        public event ExcelXMLCellStylingHandler CellStyling;

        #endregion Events

        #region members

        /// <summary>
        /// Path of the intermediate file: set in Open, then read back and deleted in Close.
        /// </summary>
        string tempFile;
        /// <summary>
        /// Holds every style written into the Styles element, keyed by Id. ExportDataTable adds the
        /// defaults with Dictionary.Add, so each instance supports one export; event styles are
        /// inserted or replace an entry with the same Id.
        /// </summary>
        Dictionary<string, ExcelXMLStyle> styles = new Dictionary<string, ExcelXMLStyle>();
        /// <summary>
        /// Counter behind GenerateStyleID; it is never reset, so generated Ids keep growing across
        /// rows.
        /// </summary>
        int styleCount;
        /// <summary>
        /// Rows written so far: 1 after the header, plus 1 per data row, plus 1 after the summary
        /// row. WriteSummaryRow reads it to size its formula range.
        /// </summary>
        int totalRows;
        #endregion members

        #region Utility methods

        /// <summary>
        /// Lets RowStyling handlers supply a style. A style reported as specified gets a generated
        /// Id when it has none. It is then stored under that Id, replacing any earlier style with
        /// the same Id, so the last style registered for an Id is the one written at Close.
        /// </summary>
        private void OnRowStyling(ExcelXMLRowStylingEventArgs args) {
            if (!EnableStyles) {
                return;
            }
            if (RowStyling != null) {
                RowStyling(this, args);
                if (args.StyleSpecified) {
                    if (String.IsNullOrEmpty(args.Style.Id)) {
                        args.Style.Id = GenerateStyleID();
                    }
                    if (styles.ContainsKey(args.Style.Id)) {
                        styles[args.Style.Id] = args.Style;
                    } else {
                        styles.Add(args.Style.Id, args.Style);
                    }
                }
            }
        }
        /// <summary>
        /// Same registration steps as OnRowStyling, for CellStyling; with EnableStyles false no
        /// handler runs and nothing is registered.
        /// </summary>
        private void OnCellStyling(ExcelXMLCellStylingEventArgs args) {
            if (!EnableStyles) {
                return;
            }
            if (CellStyling != null) {
                CellStyling(this, args);
                if (args.StyleSpecified) {
                    if (String.IsNullOrEmpty(args.Style.Id)) {
                        args.Style.Id = GenerateStyleID();
                    }
                    if (styles.ContainsKey(args.Style.Id)) {
                        styles[args.Style.Id] = args.Style;
                    } else {
                        styles.Add(args.Style.Id, args.Style);
                    }
                }
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Name of the Excel sheet.
        /// </summary>
        public string SheetName { get; set; }

        /// <summary>
        /// Determines if custom styles should be exported.
        /// </summary>
        public bool EnableStyles { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs one full export in fixed order: Open, XML preamble, styles placeholder, worksheet,
        /// columns, header row, data rows, optional summary row and closing tags. Close sits in
        /// finally, so it runs even when writing fails.
        /// </summary>
        public void ExportDataTable(DataTable dataTable) {
            bool hasColumnsWithSummary = false;
            // Without preset Columns, one column is made per DataColumn. ExportableRow.Fill
            // assigns ItemArray values by position, so preset Columns must follow the table's
            // column order and have at least as many entries.
            if (Columns == null) {
                Columns = new ExportableColumnCollection(dataTable.Columns);
            }
            try {
                Open();
                // The mso-application processing instruction marks the XML as an Excel spreadsheet
                // document.
                WriteLine("<?xml version=\"1.0\"?>" +
                          "<?mso-application progid=\"Excel.Sheet\"?>");
                WriteLine(
                    "<Workbook xmlns:o=\"urn:schemas-microsoft-com:office:office\" " +
                          "xmlns:x=\"urn:schemas-microsoft-com:office:excel\" " +
                          "xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" " +
                          "xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">");
                #region Default Styles
                // Default styles: sDef sets weight-1 borders on all four sides, and the others
                // pass an earlier Id as second constructor argument. cDtDef and cDecDef serve date
                // and decimal cells, rCol right-aligns numeric columns, hCell and rhCell are
                // header cells, and fCell and fDecCell are summary cells.
                var defaultStyle = new ExcelXMLStyle("sDef");
                defaultStyle.BorderBottom.Weight = 1;
                defaultStyle.BorderLeft.Weight = 1;
                defaultStyle.BorderRight.Weight = 1;
                defaultStyle.BorderTop.Weight = 1;
                styles.Add("sDef", defaultStyle);
                var defaultDateStyle = new ExcelXMLStyle("cDtDef", "sDef");
                defaultDateStyle.NumberFormat.Format = "General Date";
                styles.Add("cDtDef", defaultDateStyle);
                var defaultDecimalStyle = new ExcelXMLStyle("cDecDef", "sDef");
                defaultDecimalStyle.NumberFormat.Format = "#,##0.00";
                styles.Add("cDecDef", defaultDecimalStyle);
                var rightColumnStyle = new ExcelXMLStyle("rCol");
                rightColumnStyle.Alignment.Horizontal = ExcelXMLStylePosition.Right;
                styles.Add("rCol", rightColumnStyle);
                var defaultHeaderStyle = new ExcelXMLStyle("hCell", "sDef");
                defaultHeaderStyle.Font.Bold = true;
                defaultHeaderStyle.Font.Size = 11;
                styles.Add("hCell", defaultHeaderStyle);
                var rightAlignedHeaderStyle = new ExcelXMLStyle("rhCell", "hCell");
                rightAlignedHeaderStyle.Alignment.Horizontal = ExcelXMLStylePosition.Right;
                styles.Add("rhCell", rightAlignedHeaderStyle);
                var defaultFooterStyle = new ExcelXMLStyle("fCell", "sDef");
                defaultFooterStyle.Font.Bold = true;
                defaultFooterStyle.Font.Size = 11;
                styles.Add("fCell", defaultFooterStyle);
                var defaultDecimalFooterStyle = new ExcelXMLStyle("fDecCell", "fCell");
                defaultDecimalFooterStyle.NumberFormat.Format = "#,##0.00";
                styles.Add("fDecCell", defaultDecimalFooterStyle);
                #endregion DefaultStyles

                // Placeholder only: Close compares each temp-file line to exactly "<Styles />" and
                // replaces it. It must therefore stay a whole line of its own, and styles
                // registered later during row writing still reach the output.
                WriteLine("<Styles />");
                if (!String.IsNullOrEmpty(SheetName)) {
                    // A non-empty SheetName goes through FileHelper.NormalizeName and Left(30)
                    // before use; otherwise the sheet is called Sheet1.
                    WriteLine(
                        "<Worksheet ss:Name=\"{0}\">", FileHelper.NormalizeName(SheetName).Left(30));
                } else {
                    WriteLine("<Worksheet ss:Name=\"Sheet1\">");
                }
                WriteLine("<Table>");
                // export columns and width
                foreach (var column in Columns.Where(c => c.Visible)) {
                    // ss:Index is 1-based while VisibleIndex counts visible columns from 0, so the
                    // third visible column has VisibleIndex 2 and is written as Index 3. Numeric
                    // columns take the right-aligned rCol style.
                    if (column.Type == ExportColumnType.Numeric) {
                        WriteLine(
                            "<Column ss:StyleID=\"rCol\" ss:Index=\"{0}\" ss:Width=\"{1}\"/>",
                            column.VisibleIndex + 1,
                            column.Width);
                    } else {
                        WriteLine(
                            "<Column ss:Index=\"{0}\" ss:Width=\"{1}\"/>",
                            column.VisibleIndex + 1,
                            column.Width);
                    }
                    // Any visible column with an aggregate makes a summary row follow the data.
                    if (column.Aggregate != AggregateFuncion.None) {
                        hasColumnsWithSummary = true;
                    }
                }
                WriteLine("<Row>");
                // export column header names
                foreach (var column in Columns.Where(c => c.Visible)) {
                    // Header cells are always string data; numeric columns use the right-aligned
                    // rhCell so captions line up with their values.
                    if (column.Type == ExportColumnType.Numeric) {
                        WriteLine(
                            "<Cell ss:StyleID=\"rhCell\"><Data ss:Type=\"String\">{0}</Data></Cell>",
                            column.Caption);
                    } else {
                        WriteLine(
                            "<Cell ss:StyleID=\"hCell\"><Data ss:Type=\"String\">{0}</Data></Cell>",
                            column.Caption);
                    }
                }
                WriteLine("</Row>");
                // The header counts as a row, which WriteSummaryRow subtracts when sizing its
                // range.
                totalRows++;
                // export rows
                var row = new ExportableRow(this);
                foreach (DataRow dataRow in dataTable.Rows) {
                    // One ExportableRow is reused: Fill overwrites cells by position and Clear
                    // resets every value to null, so no value carries over into the next DataRow.
                    row.Fill(dataRow.ItemArray);
                    WriteRow(row);
                    row.Clear();
                    totalRows++;
                }
                if (hasColumnsWithSummary) {
                    WriteSummaryRow();
                }
                WriteLine("</Table>");
                WriteLine("</Worksheet>");
                WriteLine("</Workbook>");
            } catch (Exception) {
                throw;
            } finally {
                Close();
            }

        }
        /// <summary>
        /// Writes one data row. RowStyling may give the row a style. Each visible column, in
        /// Columns order like the header, then gets a cell. Its style is the handler style if
        /// specified, else cDtDef for Date columns or cDecDef for decimal and double values in
        /// Numeric columns, else sDef.
        /// </summary>
        public void WriteRow(ExportableRow row) {
            // call RowStyling event
            var rowStylingEventArgs = new ExcelXMLRowStylingEventArgs { Row = row };
            OnRowStyling(rowStylingEventArgs);
            // export row default style
            if (rowStylingEventArgs.StyleSpecified) {
                WriteLine("<Row ss:StyleID=\"{0}\">", rowStylingEventArgs.Style.Id);
            } else {
                WriteLine("<Row>");
            }
            // export columns
            foreach (var column in Columns) {
                if (column.Visible) {
                    var cellStylingEventArgs = new ExcelXMLCellStylingEventArgs {
                        Row = row,
                        Cell = row[column.Name]
                    };
                    // call CellStyling event
                    OnCellStyling(cellStylingEventArgs);
                    string styleName = null;
                    object value = row[column.Name].Value;
                    // For a Date column the handler's style, when given, gets its NumberFormat set
                    // to General Date, replacing any format the handler chose.
                    if (column.Type == ExportColumnType.Date) {
                        if (!cellStylingEventArgs.StyleSpecified) {
                            styleName = "cDtDef";
                        } else {
                            cellStylingEventArgs.Style.NumberFormat.Format = "General Date";
                        }
                        if (!String.IsNullOrEmpty(column.Mask)) {
                            // Mask is a composite format string applied to the raw value, for
                            // example "{0:dd/MM/yyyy}". The result is a string and so takes the
                            // string branch below.
                            value = String.Format(column.Mask, value);
                        }
                    }
                    // Only boxed decimal and double count as decimal values here; other numeric
                    // types such as int fall to the string branch, yet are still written with the
                    // Number data type below.
                    if (column.Type == ExportColumnType.Numeric && (value is decimal || value is double)) {
                        if (!cellStylingEventArgs.StyleSpecified) {
                            styleName = "cDecDef";
                        } else {
                            cellStylingEventArgs.Style.NumberFormat.Format = "#,##0.00";
                        }
                        value = Convert.ToDecimal(value).ToXmlValue(2);
                    } else {
                        // A null value stays null, and String.Format writes it as an empty Data
                        // element.
                        if (value != null) {
                            value = StringHelper.NormalizeHtml(value.ToString(), true);
                        }
                    }
                    // A handler style wins over the defaults picked above; when it has no border
                    // of its own it gets the same weight-1 borders as sDef.
                    if (cellStylingEventArgs.StyleSpecified) {
                        styleName = cellStylingEventArgs.Style.Id;
                        // Set basic border style if no border was set
                        if (!cellStylingEventArgs.Style.BorderSpecified) {
                            cellStylingEventArgs.Style.BorderTop.Weight = 1;
                            cellStylingEventArgs.Style.BorderBottom.Weight = 1;
                            cellStylingEventArgs.Style.BorderLeft.Weight = 1;
                            cellStylingEventArgs.Style.BorderRight.Weight = 1;
                        }
                    }
                    if (String.IsNullOrEmpty(styleName)) {
                        styleName = "sDef";
                    }
                    // Only the column type decides the data type: Date columns and every other
                    // non-numeric column are written as String.
                    string dataType = column.Type == ExportColumnType.Numeric ? "Number" : "String";
                    WriteLine(
                        "<Cell ss:StyleID=\"{0}\"><Data ss:Type=\"{1}\">{2}</Data></Cell>",
                        styleName,
                        dataType,
                        value);
                }
            }
            // Write, not WriteLine: the closing tag shares a temp-file line with the next element.
            // Close joins all lines without separators and matches only the placeholder line.
            Write("</Row>");
        }
        /// <summary>
        /// Writes a formula row in R1C1 notation reaching from the first data row to the row just
        /// above. With the header and 3 data rows, totalRows is 4 and Sum becomes
        /// =SUM(R[-3]C:R[-1]C), covering exactly those 3 rows.
        /// </summary>
        public void WriteSummaryRow() {
            WriteLine("<Row>");
            foreach (var column in Columns.Where(c => c.Visible)) {
                string formula = "";
                string styleName = "";
                switch (column.Aggregate) {
                    case AggregateFuncion.Sum:
                        formula = String.Format("=SUM(R[-{0}]C:R[-1]C)", totalRows - 1);
                        styleName = "fDecCell";
                        break;
                    case AggregateFuncion.Count:
                        formula = String.Format("=COUNT(R[-{0}]C:R[-1]C)", totalRows - 1);
                        styleName = "fCell";
                        break;
                    // Columns without an aggregate get no cell; each written cell carries
                    // ss:Index, so later cells still land under their own column.
                    case AggregateFuncion.None:
                        continue;
                }
                WriteLine(
                    "<Cell ss:StyleID=\"{0}\" ss:Index=\"{1}\" ss:Formula=\"{2}\"><Data ss:Type=\"Number\"></Data></Cell>",
                    styleName,
                    column.VisibleIndex + 1,
                    formula);
            }
            WriteLine("</Row>");
            totalRows++;
        }

        /// <summary>
        /// Increments before formatting, so the first generated Id is s1.
        /// </summary>
        private string GenerateStyleID() {
            styleCount++;
            return "s" + styleCount;
        }

        /// <summary>
        /// Output goes first to OutputFileName plus .temp, overwritten if present, as UTF-8 with
        /// AutoFlush so each write reaches the file at once.
        /// </summary>
        public override void Open() {
            tempFile = OutputFileName + ".temp";
            Stream = new StreamWriter(new FileStream(tempFile, FileMode.Create), Encoding.UTF8) { AutoFlush = true };
        }

        /// <summary>
        /// Finishes the document: base.Close runs before the temp file is reopened. Each temp line
        /// is then copied to OutputFileName, and the placeholder line becomes a Styles element
        /// holding every registered style.
        /// </summary>
        public override void Close() {
            base.Close();
            StreamReader reader = new StreamReader(new FileStream(tempFile, FileMode.Open), Encoding.UTF8);
            // FileMode.CreateNew throws an IOException when OutputFileName already exists, so the
            // target must not exist before the export.
            StreamWriter writer = new StreamWriter(new FileStream(OutputFileName, FileMode.CreateNew), Encoding.UTF8) { AutoFlush = true };
            string line;
            while ((line = reader.ReadLine()) != null) {
                if (line == "<Styles />") {
                    StringBuilder xs = new StringBuilder();
                    xs.Append("<Styles>");
                    foreach (ExcelXMLStyle style in styles.Values) {
                        xs.Append(style.ToString());
                    }
                    xs.Append("</Styles>");
                    writer.Write(xs.ToString());
                } else {
                    // Lines are written without line breaks, so the final file holds the whole
                    // workbook on one line.
                    writer.Write(line);
                }
            }
            reader.Close();
            reader.Dispose();
            writer.Close();
            writer.Dispose();
            // The temp file is removed through FileHelper.TryDeleteFile once both streams are
            // closed.
            FileHelper.TryDeleteFile(tempFile);
        }
        #endregion
    }
}
