/*
 * Holds two small helpers: one formats a string before appending it as a line, and one writes a
 * color as "#RRGGBB" without alpha, so red becomes "#FF0000".
 */
using System.Text;

using RENLEREN.Common;

namespace System.Text {
    public static class ExtensionMethods {
        public static StringBuilder AppendLineFormat(this StringBuilder src, string value, params object[] args) {
            return src.AppendLine(string.Format(value, args));
        }
    }
}
namespace RENLEREN {
    public static class ExtensionMethods {

        public static string ToHtmlHex(this System.Drawing.Color c) {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
    }
}
