/*
 * Declares an empty public class with no members in the common namespace.
 */
namespace RENLEREN.Common {
    public class ExcelXmlWriter {
    }
}
