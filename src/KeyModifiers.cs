/*
 * Combinable modifier-key bits, e.g. Control | Shift is 6.
 */
using System;

namespace AutoShutdown
{        
    [Flags]
    public enum KeyModifiers
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }
}
