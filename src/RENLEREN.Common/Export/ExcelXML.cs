/*
 * Supplies the pieces for writing spreadsheet XML in the ss: markup: column descriptors derived
 * from DataColumn types, a style object model whose parts each render their own XML fragment
 * through ToString, event-argument types that carry a style for a row or cell, and a base document
 * that owns the output writer. ExcelXMLStyle composes alignment, font, number format, interior and
 * border parts and emits only the parts that have been created. A document is used by setting
 * OutputFileName, calling Open, writing text through Write and WriteLine, and finishing with
 * Close.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;

namespace RENLEREN.Common.Export
{
    /// <summary>
    /// Describes one exported column; the parameterless constructor makes it visible with no
    /// aggregate, while Index, VisibleIndex and Width start at 0.
    /// </summary>
    public class ExportableColumn
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public ExportColumnType Type { get; set; }
        public string Mask { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
        public int Width { get; set; }
        public AggregateFuncion Aggregate { get; set; }

        public ExportableColumn()
        {
            this.Visible = true;
            this.Aggregate = AggregateFuncion.None;
        }

        /// <summary>
        /// Copies name and caption from the DataColumn and picks the export type from its .NET
        /// type.
        /// </summary>
        public ExportableColumn(DataColumn dataColumn)
            : this()
        {
            this.Name = dataColumn.ColumnName;
            this.Caption = dataColumn.Caption;
            Type columnType = dataColumn.DataType;

            // Only these six types count as Numeric; other numeric types such as Byte or UInt32,
            // and Boolean, fall through to Alphanumeric.
            if (columnType == typeof(Int16) || columnType == typeof(Int32) || columnType == typeof(Int64)
                || columnType == typeof(Decimal) || columnType == typeof(Single) || columnType == typeof(Double))
            {
                this.Type = ExportColumnType.Numeric;
            }
            else if (columnType == typeof(DateTime))
            {
                this.Type = ExportColumnType.Date;
            }
            else
            {
                this.Type = ExportColumnType.Alphanumeric;
            }
        }
    }

    public class ExcelXMLColumn : ExportableColumn
    {
    }

    /// <summary>
    /// One named style element; each part is created on the first read of its property and ToString
    /// writes only parts that exist, so merely reading a property makes that part appear in the
    /// output.
    /// </summary>
    public class ExcelXMLStyle
    {
        private ExcelXMLStyleAlignment _alignment;
        private ExcelXMLStyleFont _font;
        private ExcelXMLStyleNumberFormat _numberFormat;
        private ExcelXMLStyleInterior _interior;
        private ExcelXMLStyleBorder _borderTop;
        private ExcelXMLStyleBorder _borderBottom;
        private ExcelXMLStyleBorder _borderLeft;
        private ExcelXMLStyleBorder _borderRight;


        public string Id { get; set; }
        public string Parent { get; set; }

        public ExcelXMLStyleAlignment Alignment
        {
            get { return this._alignment ??(_alignment = new ExcelXMLStyleAlignment()); }
            set { _alignment = value; }
        }

        public ExcelXMLStyleFont Font
        {
            get { return this._font ?? (_font = new ExcelXMLStyleFont()); }
            set { _font = value; }
        }

        public ExcelXMLStyleNumberFormat NumberFormat
        {
            get { return this._numberFormat ?? (_numberFormat = new ExcelXMLStyleNumberFormat()); }
            set { _numberFormat = value; }
        }

        public ExcelXMLStyleInterior Interior
        {
            get { return this._interior ?? (_interior = new ExcelXMLStyleInterior()); }
            set { _interior = value; }
        }

        /// <summary>
        /// Each border getter creates its border with the matching position and the default weight
        /// of 1.
        /// </summary>
        public ExcelXMLStyleBorder BorderTop
        {
            get { return this._borderTop ?? (_borderTop = new ExcelXMLStyleBorder(ExcelXMLStylePosition.Top)); }
            set { _borderTop = value; }
        }

        public ExcelXMLStyleBorder BorderBottom
        {
            get { return this._borderBottom ?? (_borderBottom = new ExcelXMLStyleBorder(ExcelXMLStylePosition.Bottom)); }
            set { _borderBottom = value; }
        }

        public ExcelXMLStyleBorder BorderLeft
        {
            get { return this._borderLeft ?? (_borderLeft = new ExcelXMLStyleBorder(ExcelXMLStylePosition.Left)); }
            set { _borderLeft = value; }
        }

        public ExcelXMLStyleBorder BorderRight
        {
            get { return this._borderRight ?? (_borderRight = new ExcelXMLStyleBorder(ExcelXMLStylePosition.Right)); }
            set { _borderRight = value; }
        }

        /// <summary>
        /// True if any border exists; these checks read the fields, so unlike the border getters
        /// they never create a border.
        /// </summary>
        public bool BorderSpecified
        {
            get
            {
                return this.BorderTopSpecified
                    || this.BorderBottomSpecified
                    || this.BorderLeftSpecified
                    || this.BorderRightSpecified;
            }
        }

        public bool BorderTopSpecified
        {
            get { return (_borderTop != null); }
        }

        public bool BorderBottomSpecified
        {
            get { return (_borderBottom != null); }
        }

        public bool BorderLeftSpecified
        {
            get { return (_borderLeft != null); }
        }

        public bool BorderRightSpecified
        {
            get { return (_borderRight != null); }
        }

        public ExcelXMLStyle()
        {
        }

        public ExcelXMLStyle(string id)
        {
            Id = id;
        }

        public ExcelXMLStyle(string id, string parent)
        {
            Id = id;
            Parent = parent;
        }

        /// <summary>
        /// Writes parts in fixed order: alignment, font, number format, interior, then the borders
        /// inside one Borders wrapper; a style with Id s1 whose only part is a bold font renders
        /// &lt;Style ss:ID="s1"&gt;&lt;Font ss:Bold="1"/&gt;&lt;/Style&gt;.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            // opening tag
            result.AppendFormat("<Style ss:ID=\"{0}\"", Id);

            // parent?
            if (!string.IsNullOrEmpty(Parent)) result.AppendFormat(" ss:Parent=\"{0}\"", Parent);

            result.Append(">");

            // Fields rather than properties are tested so that rendering does not create parts
            // that were never used.
            if (this._alignment != null) result.Append(this._alignment.ToString());
            if (this._font != null) result.Append(this._font.ToString());
            if (this._numberFormat != null) result.Append(this._numberFormat.ToString());
            if (this._interior != null) result.Append(this._interior.ToString());

            // The Borders wrapper is written only when at least one side exists, so a style
            // without borders has no empty Borders element.
            bool borderSpecified = (this._borderTop != null || this._borderBottom != null
                || this._borderLeft != null || this._borderRight != null);

            if (borderSpecified) result.Append("<Borders>");

            if (this._borderTop != null) result.Append(this._borderTop.ToString());
            if (this._borderBottom != null) result.Append(this._borderBottom.ToString());
            if (this._borderLeft != null) result.Append(this._borderLeft.ToString());
            if (this._borderRight != null) result.Append(this._borderRight.ToString());

            if (borderSpecified) result.Append("</Borders>");

            // closing tag
            result.Append("</Style>");

            return result.ToString();
        }
    }

    public class ExcelXMLStyleAlignment
    {
        public ExcelXMLStylePosition Vertical { get; set; }
        public ExcelXMLStylePosition Horizontal { get; set; }

        /// <summary>
        /// A side set to None is left out and any other value is written by its enum name, so with
        /// both None the result is a bare &lt;Alignment/&gt;.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            // opening tag
            result.Append("<Alignment");

            // vertical?
            if (Vertical != ExcelXMLStylePosition.None) result.AppendFormat(" ss:Vertical=\"{0}\"", this.Vertical);

            // horizontal?
            if (Horizontal != ExcelXMLStylePosition.None) result.AppendFormat(" ss:Horizontal=\"{0}\"", Horizontal);

            // closing tag
            result.Append("/>");

            return result.ToString();
        }
    }

    public class ExcelXMLStyleFont
    {
        public string FontName { get; set; }
        public string Family { get; set; }
        public int Size { get; set; }
        public Color Color { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }

        /// <summary>
        /// Each attribute is written only when set: non-empty names, Size above 0, a Color other
        /// than Color.Empty converted with ColorTranslator.ToHtml, and true flags, with Underline
        /// written as Single; Bold with Size 10 gives &lt;Font ss:Size="10" ss:Bold="1"/&gt;.
        /// </summary>
        override public string ToString()
        {
            StringBuilder result = new StringBuilder();

            // opening tag
            result.Append("<Font");

            // font name
            if (!string.IsNullOrEmpty(FontName)) result.AppendFormat(" ss:FontName=\"{0}\"", FontName);

            // family
            if (!string.IsNullOrEmpty(Family)) result.AppendFormat(" ss:Family=\"{0}\"", Family);

            // size
            if (Size > 0) result.AppendFormat(" ss:Size=\"{0}\"", Size);

            // color
            if (Color != Color.Empty) result.AppendFormat(" ss:Color=\"{0}\"", ColorTranslator.ToHtml(Color));

            // bold
            if (Bold) result.Append(" ss:Bold=\"1\"");

            // italic
            if (Italic) result.Append(" ss:Italic=\"1\"");

            // underline
            if (Underline) result.Append(" ss:Underline=\"Single\"");

            // closing tag
            result.Append("/>");

            return result.ToString();
        }
    }

    public class ExcelXMLStyleNumberFormat
    {
        public string Format { get; set; }

        /// <summary>
        /// An unset or empty Format yields a bare &lt;NumberFormat/&gt;.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            // opening tag
            result.Append("<NumberFormat");

            // format?
            if (!string.IsNullOrEmpty(Format)) result.AppendFormat(" ss:Format=\"{0}\"", Format);

            // closing tag
            result.Append("/>");

            return result.ToString();
        }
    }

    public class ExcelXMLStyleInterior
    {
        public Color Color { get; set; }
        public ExcelXMLStylerColorPattern Pattern { get; set; }

        /// <summary>
        /// Color and Pattern are written together only when Color is set; without a colour, Pattern
        /// is ignored and the element is &lt;Interior /&gt;.
        /// </summary>
        override public string ToString()
        {

            StringBuilder result = new StringBuilder();

            // opening tag
            result.Append("<Interior");

            if (this.Color != Color.Empty)
            {
                result.AppendFormat(" ss:Color=\"{0}\"", ColorTranslator.ToHtml(this.Color));
                result.AppendFormat(" ss:Pattern=\"{0}\"", this.Pattern);
            }

            // closing tag
            result.Append(" />");

            return result.ToString();
        }
    }

    public class ExcelXMLStyleBorder
    {
        public int Weight { get; set; }
        public ExcelXMLStylerLineStyle LineStyle { get; set; }
        public ExcelXMLStylePosition Position { get; set; }


        public ExcelXMLStyleBorder()
        {
            this.Weight = 1;
        }

        /// <summary>
        /// Chains to the parameterless constructor so a positioned border still gets weight 1.
        /// </summary>
        public ExcelXMLStyleBorder(ExcelXMLStylePosition position) : this()
        {
            this.Position = position;
        }

        /// <summary>
        /// All three attributes are always written, the enums by their names and Weight as a number
        /// that defaults to 1.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.AppendFormat("<Border ss:Position=\"{0}\" ss:LineStyle=\"{1}\" ss:Weight=\"{2}\" />", Position,
                                LineStyle, Weight);
            return result.ToString();
        }
    }

    /// <summary>
    /// Passed to row-styling handlers; Style is created on its first read, so a handler can style a
    /// row just by reading Style and changing it.
    /// </summary>
    public class ExcelXMLRowStylingEventArgs : EventArgs
    {
        private ExcelXMLStyle _style;
        public ExcelXMLStyle Style { get { return this._style ?? (_style = new ExcelXMLStyle()); } set { _style = value; } }
        /// <summary>
        /// Reads the field, so asking does not create a style; it becomes true once Style has been
        /// read or set.
        /// </summary>
        internal bool StyleSpecified { get { return (_style != null); } }
        public ExportableRow Row { get; set; }
    }

    /// <summary>
    /// Cell-level variant carrying the row from the base class plus the cell being styled.
    /// </summary>
    public class ExcelXMLCellStylingEventArgs : ExcelXMLRowStylingEventArgs
    {
        public ExportableCell Cell { get; set; }
    }

    /// <summary>
    /// Base for export documents; all output goes through the one StreamWriter it holds.
    /// </summary>
    public abstract class ExportableDocumentBase
    {
        private StreamWriter _stream;
        /// <summary>
        /// The setter lets a caller supply its own writer instead of calling Open.
        /// </summary>
        public StreamWriter Stream { get { return _stream; } set {_stream = value;} }

        public ExportableColumnCollection Columns { get; set; }
        public string OutputFileName { get; set; }
        public bool Compress { get; set; }

        /// <summary>
        /// Creates or truncates OutputFileName and wraps it in a UTF-8 writer whose AutoFlush
        /// pushes every write to the file; Open must run, or Stream be set, before any Write.
        /// </summary>
        public virtual void Open()
        {
            _stream = new StreamWriter(new FileStream(this.OutputFileName, FileMode.Create), Encoding.UTF8) { AutoFlush = true };
        }

        /// <summary>
        /// Always goes through composite formatting, even with no args, so literal braces in
        /// lineText must be doubled as {{ and }} or a FormatException is thrown.
        /// </summary>
        public void WriteLine(string lineText, params object[] args)
        {
            Stream.WriteLine(lineText, args);
        }

        /// <summary>
        /// Same formatting rule as WriteLine, without the line terminator.
        /// </summary>
        public void Write(string text, params object[] args)
        {
            Stream.Write(text, args);
        }

        /// <summary>
        /// Closing the writer also closes the file it wraps; Stream still refers to the closed
        /// writer, so Open must run again before any further writes.
        /// </summary>
        public virtual void Close()
        {
            Stream.Close();
            Stream.Dispose();
        }
    }
}
