/*
 * Checks the CSV and spreadsheet-XML exporters on a small in-memory sales table. Its values
 * contain the CSV separator, quotes, markup characters and nulls. Each test builds an
 * ExportableColumnCollection from the table's columns, then sets masks, visibility, captions or
 * aggregates. It calls ExportDataTable and reads the written file back. CSV output is compared
 * line by line. XML output is loaded into an XmlDocument and queried by XPath in the spreadsheet
 * namespace. One test also points the shared log at a file, to show that a failing mask is logged
 * while the export carries on.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using RENLEREN.Common.Export;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Each test instance gets its own temporary directory, so output files from different
        /// tests never overwrite each other.
        /// </summary>
        private readonly string _dir = TestPostgres.NewTempDirectory();

        /// <summary>
        /// Row one holds the CSV separator. Row two holds quotes, angle brackets and an ampersand.
        /// Row three has a null produto and a DBNull date, giving empty cells.
        /// </summary>
        private static DataTable Vendas()
        {
            var table = new DataTable();
            table.Columns.Add("produto", typeof(string));
            table.Columns.Add("valor", typeof(decimal));
            table.Columns.Add("data", typeof(DateTime));
            table.Columns.Add("interno", typeof(string));
            table.Rows.Add("caneta; azul", 1234.5m, new DateTime(2024, 11, 5), "x");
            table.Rows.Add("\"lápis\" <HB> & cia", 2m, new DateTime(2025, 3, 1), "y");
            table.Rows.Add(null, 10m, DBNull.Value, "z");
            return table;
        }

        [Fact]
        public void Csv_WritesVisibleColumnsWithMasksAndSeparators()
        {
            var table = Vendas();
            var csv = new CsvWriter { OutputFileName = Path.Combine(_dir, "vendas.csv"), ExportColumnNames = true, Columns = new ExportableColumnCollection(table.Columns) };
            // Masks are composite format strings applied to each value of the column.
            csv.Columns["valor"].Mask = "{0:0.00}";
            csv.Columns["data"].Mask = "{0:dd/MM/yyyy}";
            // A hidden column is left out of both the header and the data lines.
            csv.Columns["interno"].Visible = false;

            csv.ExportDataTable(table);

            // The semicolon inside caneta; azul is replaced by a space, leaving two spaces. Quotes
            // and markup pass through unchanged, and nulls become empty fields. 1234.5 under the
            // 0.00 mask becomes 1234.50.
            Assert.Equal(new[] { "produto;valor;data", "caneta  azul;1234.50;05/11/2024", "\"lápis\" <HB> & cia;2.00;01/03/2025", ";10.00;" },
                File.ReadAllLines(csv.OutputFileName));
        }

        [Fact]
        public void Csv_LogsAValueItsMaskCannotFormat_AndExportsItAsItIs()
        {
            var table = Vendas();
            string log = Path.Combine(_dir, "export.log");
            // The exporter reports failures through the static LogAtual. This points it at a file
            // in the test directory with error logging on.
            LogProvider.LogAtual = new LogProvider(new FileInfo(log)) { ErrorLog = true };
            LogProvider.LogAtual.CriarSeNaoExistir();
            var csv = new CsvWriter { OutputFileName = Path.Combine(_dir, "mask.csv"), Columns = new ExportableColumnCollection(table.Columns) };
            // {0:}} is not a valid composite format, so formatting fails for each produto value.
            csv.Columns["produto"].Mask = "{0:}}";

            csv.ExportDataTable(table);

            // The first line is already data, with no header. The unformattable value is still
            // written, with its separator replaced, and valor has no mask, so it appears as
            // 1234.5.
            Assert.StartsWith("caneta  azul;1234.5;", File.ReadAllLines(csv.OutputFileName)[0]);
            Assert.Contains("ERROR: Erro na exportação para CSV. Não foi possível formatar o valor \"caneta; azul\" da coluna \"produto\" com a máscara \"{0:}}\"", File.ReadAllText(log));
        }

        [Fact]
        public void ExcelXml_WritesAWorkbookWithStylesAndASummaryRow()
        {
            var table = Vendas();
            // The sheet name contains a colon and slashes, which the last assertion shows turned
            // into underscores. EnableStyles is set so the row and cell styles below are written.
            var writer = new ExcelXMLWriter { OutputFileName = Path.Combine(_dir, "vendas.xml"), SheetName = "Vendas: 2024/25", EnableStyles = true, Columns = new ExportableColumnCollection(table.Columns) };
            foreach (var column in writer.Columns)
                column.Caption = column.Name.ToUpper();
            // A Sum aggregate on valor adds a summary row after the data.
            writer.Columns["valor"].Aggregate = AggregateFuncion.Sum;
            writer.Columns["interno"].Visible = false;
            // Only the first data row has valor above 1000, so only it is bolded. The cell handler
            // colours just the null produto cell of the third row.
            writer.RowStyling += (s, e) => { if ((decimal)e.Row["valor"].Value > 1000) e.Style.Font.Bold = true; };
            writer.CellStyling += (s, e) => { if (e.Cell.ColumnName == "produto" && Convert.IsDBNull(e.Cell.Value)) e.Style.Interior.Color = Color.FromArgb(255, 255, 0); };

            writer.ExportDataTable(table);

            var doc = new XmlDocument();
            doc.Load(writer.OutputFileName);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            // No .temp file may be left next to the output.
            Assert.False(File.Exists(writer.OutputFileName + ".temp"));
            // The hidden interno column is left out, so there are three column elements, indexed 1
            // to 3.
            Assert.Equal(new[] { "1", "2", "3" }, doc.SelectNodes("//ss:Column", ns).Cast<XmlElement>().Select(c => c.GetAttribute("ss:Index")).ToArray());
            var rows = doc.SelectNodes("//ss:Row", ns).Cast<XmlElement>().ToArray();
            // Five rows: the header, three data rows and the summary row.
            Assert.Equal(5, rows.Length);
            Assert.Equal("PRODUTO|VALOR|DATA", string.Join("|", rows[0].SelectNodes("ss:Cell/ss:Data", ns).Cast<XmlNode>().Select(d => d.InnerText)));
            Assert.Equal("\"lápis\" <HB> & cia|2.00", string.Join("|", rows[2].SelectNodes("ss:Cell/ss:Data", ns).Cast<XmlNode>().Take(2).Select(d => d.InnerText)));
            // Decimal values are typed as Number in the data element.
            Assert.Equal("Number", ((XmlElement)rows[1].SelectSingleNode("ss:Cell[2]/ss:Data", ns)).GetAttribute("ss:Type"));
            // The formula uses relative R1C1 references. R[-3]C to R[-1]C, taken from the summary
            // row, covers the three data rows above in the same column.
            Assert.Equal("=SUM(R[-3]C:R[-1]C)", ((XmlElement)rows[4].SelectSingleNode("ss:Cell", ns)).GetAttribute("ss:Formula"));

            // Styles are linked by ID, so the row's and cell's StyleID attributes are resolved to
            // their Style elements.
            string boldStyle = rows[1].GetAttribute("ss:StyleID");
            Assert.Equal("1", doc.SelectSingleNode("//ss:Style[@ss:ID='" + boldStyle + "']/ss:Font", ns).Attributes["ss:Bold"].Value);
            string yellowStyle = ((XmlElement)rows[3].SelectSingleNode("ss:Cell", ns)).GetAttribute("ss:StyleID");
            // Color.FromArgb(255, 255, 0) is written as the hex text #FFFF00.
            Assert.Equal("#FFFF00", doc.SelectSingleNode("//ss:Style[@ss:ID='" + yellowStyle + "']/ss:Interior", ns).Attributes["ss:Color"].Value);
            Assert.Equal("Vendas_ 2024_25", ((XmlElement)doc.SelectSingleNode("//ss:Worksheet", ns)).GetAttribute("ss:Name"));
        }

        [Fact]
        public void ExcelXml_HeaderRowTakesTheColumnCaptionsOfTheDataTable()
        {
            var table = Vendas();
            // The header uses each DataColumn's Caption, which defaults to the column name, so
            // only valor's header differs. No column is hidden here, so interno appears too.
            table.Columns["valor"].Caption = "Valor (R$)";
            var writer = new ExcelXMLWriter { OutputFileName = Path.Combine(_dir, "cabecalho.xml"), Columns = new ExportableColumnCollection(table.Columns) };

            writer.ExportDataTable(table);

            var doc = new XmlDocument();
            doc.Load(writer.OutputFileName);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            Assert.Equal("produto|Valor (R$)|data|interno", string.Join("|", doc.SelectNodes("//ss:Row[1]/ss:Cell/ss:Data", ns).Cast<XmlNode>().Select(d => d.InnerText)));
        }
    }
}
