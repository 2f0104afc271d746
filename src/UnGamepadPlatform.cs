/*
 * Platform bit flags with one bit each; All is 0 and carries no bits.
 */
using System;

[Flags]
public enum UnGamepadPlatform
{
    All = 0,
    Windows = 1 << 0,
    Mac = 1 << 1,
    Linux = 1 << 2,
    Touch = 1 << 3,
    XboxOne = 1 << 4,
    Switch = 1 << 5,
    GameCoreScarlett = 1 << 6,
    PS5 = 1 << 7,
}
