/*
 * Bit flags for modifier keys that combine, so SHIFT | CONTROL gives 3, while NONE is zero.
 */
using System;

namespace IBM.Cloud.SDK
{
    [Flags]
    public enum KeyModifiers
    {
        NONE = 0,
        SHIFT = 1,
        CONTROL = 2,
        ALT = 4
    }
}
