/*
 * Holds plain data for weather settings. One class carries a named weather's flags, wind range,
 * fog densities, light intensities and colours split by morning, day, evening and night. The other
 * ties a biome to an environment name with a weight. Neither class has behaviour; they only carry
 * values.
 */
using System;
using UnityEngine;

namespace Brivovel.Weather
{
  
  internal sealed class WeatherDefinition
  {
      internal string Name;
      internal string ParticleParent;
      internal bool IsWet;
      internal bool IsFreezing;
      internal bool IsFreezingAtNight;
      internal bool IsCold;
      internal bool IsColdAtNight;
      internal bool AlwaysDark;
      /// <summary>
      /// Numeric fields start at zero unless set, unlike the colours below.
      /// </summary>
      internal float WindMin;
      internal float WindMax;
      internal float RainCloudAlpha;
      internal float AmbientVol;
      internal float FogDensityMorning;
      internal float FogDensityDay;
      internal float FogDensityEvening;
      internal float FogDensityNight;
      internal float LightIntensityDay;
      internal float LightIntensityNight;
      internal float SunAngle;

      /// <summary>
      /// Every colour starts as white, so any colour left unset reads as white rather than Color's
      /// default of clear black.
      /// </summary>
      internal Color AmbientDay = Color.white;
      internal Color AmbientNight = Color.white;
      internal Color SunMorning = Color.white;
      internal Color SunDay = Color.white;
      internal Color SunEvening = Color.white;
      internal Color SunNight = Color.white;
      internal Color FogMorning = Color.white;
      internal Color FogDay = Color.white;
      internal Color FogEvening = Color.white;
      internal Color FogNight = Color.white;
      internal Color FogSunMorning = Color.white;
      internal Color FogSunDay = Color.white;
      internal Color FogSunEvening = Color.white;
      internal Color FogSunNight = Color.white;
  }

  internal sealed class BiomeWeatherDefinition
  {
      /// <summary>
      /// These fields are readonly, so the three values are fixed once the constructor has run.
      /// </summary>
      internal readonly Heightmap.Biome Biome;
      internal readonly string Environment;
      internal readonly float Weight;

      internal BiomeWeatherDefinition(Heightmap.Biome biome, string environment, float weight)
      {
          Biome = biome;
          Environment = environment;
          Weight = weight;
      }
  }
}
