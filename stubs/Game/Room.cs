// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using UnityEngine;

public class Room : MonoBehaviour
{
    [Flags]
    public enum Theme
    {
        None = 0,
        Crypt = 1,
        SunkenCrypt = 2,
        Cave = 4,
        ForestCrypt = 8,
        GoblinCamp = 16,
        MeadowsVillage = 32,
        MeadowsFarm = 64,
        DvergerTown = 128,
        DvergerBoss = 256,
        ForestCryptHildir = 512,
        CaveHildir = 1024,
        PlainsFortHildir = 2048,
        AshlandRuins = 4096,
        FortressRuins = 8192
    }

    public Vector3Int m_size;
    public Theme m_theme = Theme.Crypt;
}
