/*
 * Flags that relax a string comparison and can be combined; None applies none of them.
 */
using System;

namespace RENLEREN.Common
{
    [Flags]
    public enum StringHelperCompareOptions
    {
        None = 0,
        IgnoreWhiteSpaces = (1 << 0),
        IgnoreBlankLine = (1 << 1),
        IgnoreCase = (1 << 2),
    }
}
