namespace RENLEREN.Common.Export
{
    /// <summary>
    /// Documento de exportação que tem as colunas exportadas.
    /// </summary>
    public interface IExportableDocument
    {
        ExportableColumnCollection Columns { get; set; }
    }

    /// <summary>
    /// Members take implicit values from 0 in declaration order, so inserting one shifts the
    /// numeric value of every later member.
    /// </summary>
    public enum ExportColumnType
    {
        Alphanumeric,
        Numeric,
        Date,
    }

    /// <summary>
    /// None is the zero value, so an unset field means no aggregate.
    /// </summary>
    public enum AggregateFuncion
    {
        None,
        Sum,
        Count,
    }

    /// <summary>
    /// Posição de borda e alinhamento no Excel XML (ss:Position, ss:Vertical, ss:Horizontal).
    /// </summary>
    public enum ExcelXMLStylePosition
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
    }

    /// <summary>
    /// Padrão de preenchimento no Excel XML (ss:Pattern).
    /// </summary>
    public enum ExcelXMLStylerColorPattern
    {
        Solid,
        Gray75,
        Gray50,
        Gray25,
        Gray125,
        Gray0625,
        HorzStripe,
        VertStripe,
        DiagStripe,
        DiagCross,
    }

    /// <summary>
    /// Estilo de linha de borda no Excel XML (ss:LineStyle).
    /// </summary>
    public enum ExcelXMLStylerLineStyle
    {
        Continuous,
        Dash,
        Dot,
        DashDot,
        DashDotDot,
        Double,
    }

    /// <summary>
    /// Follows the usual (sender, args) event handler shape.
    /// </summary>
    public delegate void ExcelXMLRowStylingHandler(object sender, ExcelXMLRowStylingEventArgs e);

    public delegate void ExcelXMLCellStylingHandler(object sender, ExcelXMLCellStylingEventArgs e);
}
