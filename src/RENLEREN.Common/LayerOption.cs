/*
 * Flags that can be combined with |, each a distinct power of two; None is 0 and sets nothing.
 */
using System;

namespace RENLEREN.Common
{
    [Flags]
    public enum LayerOptions
    {
        None = 0x0,
        ForcedInsert = 0x1,
        UpdateAllFields = 0x2,
        EnableExplicitIDs = 0x4,
        InsertAllFields = 0x8,
    }
}
