/*
 * Declares an empty public class with no members in the helpers namespace.
 */
using System.Drawing.Imaging;
using RENLEREN.Common.Data;

namespace RENLEREN.Common.Helpers {
    public class MergeHelper {
    }
}
