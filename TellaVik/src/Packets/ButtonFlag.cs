/*
 * Gamepad buttons as single-bit flags, so a combined button value can be tested by masking or
 * HasFlag. For example, BtnA and DpadUp pressed together give 1 + 64 = 65.
 */
using System;

namespace TellaVik.Packets
{
    [Flags]
    public enum ButtonFlag : uint
    {
        // gamepad buttons
        BtnA = 1 << 0,
        BtnY = 1 << 1,
        BtnB = 1 << 2,
        BtnX = 1 << 3,

        DpadLeft = 1 << 4,
        DpadRight = 1 << 5,
        DpadUp = 1 << 6,
        DpadDown = 1 << 7,

        Options = 1 << 8,
        BumperLeft = 1 << 9,
        BumperRight = 1 << 10,
        TriggerLeft = 1 << 11,
        TriggerRight = 1 << 12,
        StickClickLeft = 1 << 13,
        StickClickRight = 1 << 14

    }
}
