/*
 * Bit flags for connection scopes; AutoClose is the only set bit, and Default sets none.
 */
using System;

namespace RENLEREN.Common
{
    [Flags]
    public enum ConnectionScopeOptions
    {
        Default = 0x0,
        AutoClose = 0x1,
    }
}
