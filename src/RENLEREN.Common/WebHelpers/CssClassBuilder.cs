/*
 * Builds the text of one CSS rule from typed properties and free-form declarations. Callers set
 * the nullable and boolean properties, optionally add raw declarations through AddStyle, then call
 * ToString to get 'selector{declarations}'; unset nullable properties and false flags emit
 * nothing. The static CreateGradientBackground overloads produce the multi-vendor background
 * declarations that ToString uses when both background colours are set, and can also be called on
 * their own. Clear resets an instance so it can build another rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Web.UI.WebControls;

namespace RENLEREN.Common.WebHelpers
{
    public class CssClassBuilder
    {
        /// <summary>
        /// Selector text written verbatim before the opening brace; it may hold several selectors
        /// separated by commas.
        /// </summary>
        public string Name { get; set; }
        public Unit? FontSize { get; set; }
        public Color? ForeColor { get; set; }
        /// <summary>
        /// When BgColor1 and BgColor2 are both set they become a top-to-bottom gradient; when only
        /// one is set it becomes a plain background-color.
        /// </summary>
        public Color? BgColor1 { get; set; }
        public Color? BgColor2 { get; set; }
        public Unit? Height { get; set; }
        public Unit? LineHeight { get; set; }
        public Unit? Width { get; set; }
        public Unit? PaddingLeft { get; set; }
        public Unit? PaddingTop { get; set; }
        public Unit? PaddingRight { get; set; }
        public Unit? PaddingBottom { get; set; }
        public bool FontBold { get; set; }
        public bool FontItalic { get; set; }
        /// <summary>
        /// Appends ' !important' to every declaration ToString writes, including the gradient block
        /// and the entries added through AddStyle.
        /// </summary>
        public bool UseImportantDeclaration { get; set; }

        /// <summary>
        /// Extra declarations keyed by lower-cased property name, so 'Color' and 'color' share one
        /// entry and the later value wins.
        /// </summary>
        private Dictionary<string, string> _additionalStyles = new Dictionary<string, string>();

        public CssClassBuilder()
        {
        }

        public CssClassBuilder(string name) : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// Joins several selectors into one group, e.g. ('.a', '.b') gives the Name '.a, .b'; a
        /// call with a single string argument binds to the string constructor instead.
        /// </summary>
        public CssClassBuilder(params string[] selectors) : this(String.Join(", ", selectors)) { }

        /// <summary>
        /// Lower-casing the key means setting the same property twice with different casing
        /// replaces the value rather than emitting two declarations; a null property name throws on
        /// ToLower.
        /// </summary>
        public void AddStyle(string cssPropertyName, string value)
        {
            if (this._additionalStyles.ContainsKey(cssPropertyName.ToLower()))
                this._additionalStyles[cssPropertyName.ToLower()] = value;
            else
                this._additionalStyles.Add(cssPropertyName.ToLower(), value);
        }

        /// <summary>
        /// Converts both colours with ColorTranslator.ToHtml and delegates to the string overload,
        /// so both overloads give identical output for the same colours.
        /// </summary>
        public static string CreateGradientBackground(System.Drawing.Color cor1, System.Drawing.Color cor2, short direction = 1, bool useImportant = false)
        {
            var htmlCor1 = System.Drawing.ColorTranslator.ToHtml(cor1);
            var htmlCor2 = System.Drawing.ColorTranslator.ToHtml(cor2);
            return CreateGradientBackground(htmlCor1, htmlCor2, direction, useImportant);

        }

        /// <summary>
        /// Direction 1 draws left to right and 2 top to bottom; any other value matches no case and
        /// returns an empty string. The plain first-colour background comes first as a fallback,
        /// then the vendor-prefixed forms, then standard linear-gradient, then the legacy filter,
        /// so a browser keeps the last background value it understands.
        /// </summary>
        public static string CreateGradientBackground(string htmlCor1, string htmlCor2, short direction = 1, bool useImportant = false)
        {
            var importantDeclaration = useImportant ? " !important" : "";

            var builder = new StringBuilder();

            switch (direction)
            {
                case 1:
                    builder.AppendFormat("background: {0}{1};", htmlCor1, importantDeclaration);
                    builder.AppendFormat("background: -moz-linear-gradient(left, {0} 0%, {1} 100%){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("background: -webkit-gradient(linear, left top, right top, color-stop(0%,{0}), color-stop(100%,{1})){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("background: -webkit-linear-gradient(left, {0} 0%,{1} 100%){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("background: -o-linear-gradient(left, {0} 0%,{1} 100%){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("background: -ms-linear-gradient(left, {0} 0%,{1} 100%){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("background: linear-gradient(to right, {0} 0%,{1} 100%){2};", htmlCor1, htmlCor2, importantDeclaration);
                    // GradientType=1 makes the legacy filter horizontal to match this case; the
                    // vertical case uses GradientType=0.
                    builder.AppendFormat("filter: progid:DXImageTransform.Microsoft.gradient( startColorstr='{0}', endColorstr='{1}',GradientType=1 ){2};", htmlCor1, htmlCor2, importantDeclaration);
                    break;
                case 2:
                    builder.AppendFormat("background: {0}{1};", htmlCor1, importantDeclaration);
                    builder.AppendFormat("background: -moz-linear-gradient(top, {0} 0%, {1} 100%){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("background: -webkit-gradient(linear, left top, left bottom, color-stop(0%,{0}), color-stop(100%,{1})){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("background: -webkit-linear-gradient(top,  {0} 0%,{1} 100%){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("background: -o-linear-gradient(top, {0} 0%,{1} 100%){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("background: -ms-linear-gradient(top, {0} 0%,{1} 100%){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("background: linear-gradient(to bottom, {0} 0%,{1} 100%){2};", htmlCor1, htmlCor2, importantDeclaration);
                    builder.AppendFormat("filter: progid:DXImageTransform.Microsoft.gradient( startColorstr='{0}', endColorstr='{1}',GradientType=0){2};", htmlCor1, htmlCor2, importantDeclaration);
                    break;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes declarations in a fixed order (font-size, color, background, height, line-height,
        /// width, bold, italic, paddings, then AddStyle entries) with no line breaks, e.g. Name
        /// '.btn', a 12-pixel FontSize and FontBold give '.btn{font-size: 12px;font-weight:
        /// bold;}'; a null Name yields a rule starting with '{'.
        /// </summary>
        public override string ToString()
        {
            string impt = UseImportantDeclaration ? " !important" : "";

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}", this.Name);
            sb.Append("{");


            // Unit.ToString includes the unit type, so a 12-pixel Unit prints '12px' and a 50
            // percent Unit prints '50%'.
            if (this.FontSize.HasValue)
                sb.AppendFormat("font-size: {0}{1};", this.FontSize.ToString(), impt);

            if (this.ForeColor.HasValue)
                sb.AppendFormat("color: {0}{1};", ColorTranslator.ToHtml(this.ForeColor.Value), impt);


            // Both background colours produce the vertical gradient block (direction 2) instead of
            // a single declaration; with exactly one of them set, whichever it is becomes
            // background-color.
            if (this.BgColor1.HasValue && this.BgColor2.HasValue)
            {
                sb.Append(CreateGradientBackground((System.Drawing.Color)this.BgColor1, (System.Drawing.Color)this.BgColor2, 2, UseImportantDeclaration));
            }
            else if (this.BgColor1.HasValue)
            {
                sb.AppendFormat("background-color: {0}{1};", System.Drawing.ColorTranslator.ToHtml(this.BgColor1.Value), impt);
            }
            else if (this.BgColor2.HasValue)
            {
                sb.AppendFormat("background-color: {0}{1};", System.Drawing.ColorTranslator.ToHtml(this.BgColor2.Value), impt);
            }


            if (this.Height.HasValue)
                sb.AppendFormat("height: {0}{1};", this.Height.ToString(), impt);

            if (this.LineHeight.HasValue)
                sb.AppendFormat("line-height: {0}{1};", this.LineHeight.ToString(), impt);

            if (this.Width.HasValue)
                sb.AppendFormat("width: {0}{1};", this.Width.ToString(), impt);


            if (this.FontBold)
                sb.Append(String.Format("font-weight: bold{0};", impt));

            if (this.FontItalic)
                sb.Append(String.Format("font-style: italic{0};", impt));


            if (this.PaddingLeft.HasValue)
                sb.AppendFormat("padding-left: {0}{1};", this.PaddingLeft.Value.ToString(), impt);

            if (this.PaddingTop.HasValue)
                sb.AppendFormat("padding-top: {0}{1};", this.PaddingTop.Value.ToString(), impt);

            if (this.PaddingRight.HasValue)
                sb.AppendFormat("padding-right: {0}{1};", this.PaddingRight.Value.ToString(), impt);

            if (this.PaddingBottom.HasValue)
                sb.AppendFormat("padding-bottom: {0}{1};", this.PaddingBottom.Value.ToString(), impt);


            // Custom declarations come last, so one that repeats a typed property, such as
            // AddStyle("width", ...) alongside Width, appears after it and overrides it in the
            // browser.
            foreach (var o in this._additionalStyles)
                sb.AppendFormat("{0}: {1}{2};", o.Key, o.Value, impt);


            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Resets every property, including the selector name, and removes the custom declarations,
        /// so a reused instance starts from an empty rule.
        /// </summary>
        public void Clear()
        {
            this.Name = null;
            this.FontSize = null;
            this.ForeColor = null;
            this.BgColor1 = null;
            this.BgColor2 = null;
            this.Height = null;
            this.LineHeight = null;
            this.Width = null;
            this.PaddingLeft = null;
            this.PaddingTop = null;
            this.PaddingRight = null;
            this.PaddingBottom = null;
            this.FontBold = false;
            this.FontItalic = false;
            this.UseImportantDeclaration = false;
            this._additionalStyles.Clear();
        }
    }
}
