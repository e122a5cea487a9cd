/*
 * Checks that UpdateShield reads the integer radius stored on the ZDO and pins both the minimum
 * and maximum shield radius to it, held between 5 and 35 m: 12 stays 12, 99 becomes 35 and 1
 * becomes 5. The hover text must show the same value in metres.
 */
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class BuildingShieldGeneratorTests
    {
        [Theory]
        [InlineData(12, 12f)]
        [InlineData(99, 35f)]
        [InlineData(1, 5f)]
        public void UpdateShieldPinsTheStoredRadius(int stored, float expected)
        {
            Host unused = Host.Instance;
            GameObject go = new GameObject("piece_shieldgenerator(Clone)");
            try
            {
                ZNetView view = go.AddComponent<ZNetView>();
                ShieldGenerator generator = go.AddComponent<ShieldGenerator>();
                view.GetZDO().Set("NORLAZO_ShieldGen_Radius", stored);

                generator.UpdateShield();

                Assert.Equal(expected, generator.m_minShieldRadius);
                Assert.Equal(expected, generator.m_maxShieldRadius);
                Assert.Contains("NORLAZO Shield Radius: <color=orange>" + expected + " m", generator.GetHoverText());
            }
            finally
            {
                Object.DestroyImmediate(go);
            }
        }
    }
}
