// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;

[Serializable]
public class BiomeEnvSetup
{
    public string m_name = "";
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
    public List<EnvEntry> m_environments = new List<EnvEntry>();
}
