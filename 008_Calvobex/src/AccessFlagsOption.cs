/*
 * The low three bits, selected by Mask, hold one value from 1 to 6; the higher bits are
 * independent flags.
 */
using System;

[Flags]
internal enum AccessFlagsOption
{
    //0111b
    Mask = 0x7,
    NoFlags = 0x0,
    //0001b
    Read = 0x1,
    //0010b
    Write = 0x2,
    //0011b
    Execute = 0x3,
    //0100b
    Append = 0x4,
    //0101b
    Create = 0x5,
    //0110b
    Delete = 0x6,
    Attributes = 0x10,
    Owner = 0x20,
    Group = 0x40,
    Sticky = 0x80
}
