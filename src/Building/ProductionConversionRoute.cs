/*
 * Defines one immutable conversion row: station, kind, input and output prefab ids, plus amount,
 * time, fuel and an exact-prefab flag.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Building
{
    internal sealed class ProductionConversionRoute
    {
        internal readonly string StationPrefabId;
        internal readonly ProductionConversionKind Kind;
        internal readonly string InputPrefabId;
        internal readonly string OutputPrefabId;
        internal readonly int OutputAmount;
        internal readonly int ProcessTimeSeconds;
        internal readonly int FuelCost;
        internal readonly bool RequireExactPrefabs;

        /// <summary>
        /// Omitted optional arguments give amount 1, time 0, fuel 1 and the flag off.
        /// </summary>
        internal ProductionConversionRoute(
            string stationPrefabId,
            ProductionConversionKind kind,
            string inputPrefabId,
            string outputPrefabId,
            int outputAmount = 1,
            int processTimeSeconds = 0,
            int fuelCost = 1,
            bool requireExactPrefabs = false)
        {
            StationPrefabId = stationPrefabId;
            Kind = kind;
            InputPrefabId = inputPrefabId;
            OutputPrefabId = outputPrefabId;
            // The clamps keep OutputAmount at least 1 and time and fuel non-negative: an
            // outputAmount of 0 or -3 stores 1, and a processTimeSeconds of -5 stores 0.
            OutputAmount = Math.Max(1, outputAmount);
            ProcessTimeSeconds = Math.Max(0, processTimeSeconds);
            FuelCost = Math.Max(0, fuelCost);
            RequireExactPrefabs = requireExactPrefabs;
        }
    }
}
