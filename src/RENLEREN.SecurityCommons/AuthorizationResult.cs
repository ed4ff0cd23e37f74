/*
 * Bit flags selecting users, groups or both; All is -1, which sets every bit.
 */
using System;

namespace RENLEREN.SecurityCommons
{
    [Flags]
    public enum SecurityEntitiesFilter
    {
        None        = 0,
        User        = 1,
        UserGroup   = 2,
        All         = -1
    }
}
