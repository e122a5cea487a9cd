/*
 * Checks the player's repair action. A repair on the hovered piece also fixes damaged pieces
 * nearby. A repair handed a piece directly, with nothing hovered, restores it and charges build
 * stamina. A piece tied to a distant crafting station stays damaged and costs nothing. Every test
 * saves the player's hover and stamina and restores them in finally, and uses
 * CombatJobsTests.Sword() as the tool.
 */
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class BuildingRepairToolsTests
    {
        /// <summary>
        /// Health is set to half of m_health, so GetHealthPercentage starts at 0.5; the far-station
        /// test asserts that value unchanged.
        /// </summary>
        private static WearNTear DamagedPiece(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<Piece>();
            WearNTear wear = go.AddComponent<WearNTear>();
            wear.m_healthLeft = wear.m_health * 0.5f;
            return wear;
        }

        private static void Remove(WearNTear wear)
        {
            // The piece is taken out of the static list of all pieces before its object is
            // destroyed, so later piece searches do not meet it.
            Piece.s_allPieces.Remove(wear.GetComponent<Piece>());
            Object.DestroyImmediate(wear.gameObject);
        }

        /// <summary>
        /// A neighbour 5 m away is repaired and one 60 m away is not, so the spread radius lies
        /// between them.
        /// </summary>
        [Theory]
        [InlineData(5f, true)]
        [InlineData(60f, false)]
        public void RepairingADamagedPieceAlsoRepairsDamagedPiecesNearby(float distance, bool repaired)
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject previousHover = player.m_hovering;
            float stamina = player.m_stamina;
            WearNTear aimed = DamagedPiece("TestWallA", new Vector3(300f, 0f, 300f));
            WearNTear other = DamagedPiece("TestWallB", new Vector3(300f + distance, 0f, 300f));
            ItemDrop.ItemData hammer = CombatJobsTests.Sword();
            try
            {
                player.m_hovering = aimed.gameObject;
                // Stamina is pinned at 50 so the repair is not refused for lack of it and any cost
                // can be measured.
                player.m_stamina = 50f;

                // The second argument is null, so the target has to come from m_hovering.
                player.Repair(hammer, null);

                Assert.Equal(1f, aimed.GetHealthPercentage());
                Assert.Equal(repaired, other.GetHealthPercentage() >= 1f);
            }
            finally
            {
                player.m_hovering = previousHover;
                player.m_stamina = stamina;
                Remove(aimed);
                Remove(other);
            }
        }

        [Fact]
        public void ARepairAimedAtAStructureWithoutHoverRestoresIt()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject previousHover = player.m_hovering;
            float stamina = player.m_stamina;
            WearNTear target = DamagedPiece("TestRuin", new Vector3(320f, 0f, 320f));
            try
            {
                player.m_hovering = null;
                player.m_stamina = 50f;

                player.Repair(CombatJobsTests.Sword(), target.GetComponent<Piece>());

                Assert.Equal(1f, target.GetHealthPercentage());
                // Expected stamina is 50 minus the build stamina cost, compared to three decimals.
                Assert.Equal(50f - player.GetBuildStamina(), player.m_stamina, 3);
            }
            finally
            {
                player.m_hovering = previousHover;
                player.m_stamina = stamina;
                Remove(target);
            }
        }

        [Fact]
        public void ARepairAimedAtAPieceAwayFromItsStationLeavesItDamaged()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject previousHover = player.m_hovering;
            float stamina = player.m_stamina;
            WearNTear target = DamagedPiece("TestStationWall", new Vector3(340f, 0f, 340f));
            GameObject stationObject = new GameObject("TestFarWorkbench");
            try
            {
                // The station stands 500 m along both x and z from the player, about 707 m away in
                // the plane.
                stationObject.transform.position = player.transform.position + new Vector3(500f, 0f, 500f);
                CraftingStation station = stationObject.AddComponent<CraftingStation>();
                station.m_name = "$piece_testbench";
                target.GetComponent<Piece>().m_craftingStation = station;
                player.m_hovering = null;
                player.m_stamina = 50f;

                player.Repair(CombatJobsTests.Sword(), target.GetComponent<Piece>());

                Assert.Equal(0.5f, target.GetHealthPercentage());
                // Stamina still at exactly 50 shows the refused repair charged nothing.
                Assert.Equal(50f, player.m_stamina);
            }
            finally
            {
                player.m_hovering = previousHover;
                player.m_stamina = stamina;
                Remove(target);
                Object.DestroyImmediate(stationObject);
            }
        }
    }
}
