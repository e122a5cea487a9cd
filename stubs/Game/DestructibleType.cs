// Stand-in for the game's own classes, written from this plug-in's calls.
using System;

[Flags]
public enum DestructibleType
{
    None = 0,
    Default = 1,
    Tree = 2,
    Character = 4,
    Everything = 7
}
