/*
 * Filter values are separate bits a writer can combine; DefaultFilter matches each LogEntryType to
 * its bit, and All passes everything.
 */
using System;

namespace RENLEREN.Logging
{
    [Flags]
    public enum LogEntryTypeFilter
    {
        None = 0,
        All = 1,
        Sql = 2,
        Info = 4,
        Warning = 8,
        Error = 16,
        Debug = 32
    }

    public enum LogEntryType
    {
        Sql = 0,

        Info = 1,

        Warning = 2,

        Error = 3,

        Debug = 4
    }
}
