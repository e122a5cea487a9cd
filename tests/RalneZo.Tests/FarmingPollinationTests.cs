/*
 * Checks bee pollination on plants. A crop 3 units from a beehive must show "Pollinated: Yes" in
 * its hover text, and one 60 units away must show "No". Seconds banked in the crop's ZDO under
 * norlazo_bee_bonus_seconds must be added to the plant's time since planting.
 */
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class FarmingPollinationTests
    {
        [Theory]
        [InlineData(3f, "Pollinated: Yes")]
        [InlineData(60f, "Pollinated: No")]
        public void APlantNearABeehiveShowsItIsPollinated(float distance, string expected)
        {
            Host unused = Host.Instance;
            GameObject hive = new GameObject("Beehive");
            GameObject crop = new GameObject("sapling_carrot");
            try
            {
                hive.transform.position = new Vector3(900f, 0f, 900f);
                hive.AddComponent<ZNetView>();
                hive.AddComponent<Beehive>();
                // The crop is moved only along x, so its distance to the hive equals the case's
                // value.
                crop.transform.position = hive.transform.position + new Vector3(distance, 0f, 0f);
                crop.AddComponent<ZNetView>();
                Plant plant = crop.AddComponent<Plant>();

                Assert.Contains(expected, plant.GetHoverText());
            }
            finally
            {
                Object.DestroyImmediate(hive);
                Object.DestroyImmediate(crop);
            }
        }

        [Fact]
        public void BankedBeeSecondsAddToTheGrowthTime()
        {
            Host unused = Host.Instance;
            GameObject crop = new GameObject("sapling_carrot");
            try
            {
                ZNetView view = crop.AddComponent<ZNetView>();
                Plant plant = crop.AddComponent<Plant>();
                plant.m_timeSincePlanted = 100d;
                // The banked bonus is a float in the ZDO, while the planted time is a double field
                // on the plant.
                view.GetZDO().Set("norlazo_bee_bonus_seconds", 30f);

                // 100 seconds of growth plus 30 banked bee seconds gives 130, compared to three
                // decimal places.
                Assert.Equal(130d, plant.TimeSincePlanted(), 3);
            }
            finally
            {
                Object.DestroyImmediate(crop);
            }
        }
    }
}
