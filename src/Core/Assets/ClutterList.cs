/*
 * Keeps a fixed, ordered table of object names for other code in the assembly to read through one
 * static array; most names end in "_bal", but a few, such as "seaBush6" and "mistlandsBush6", do
 * not.
 */
namespace Brivovel.Core.Assets
{

    internal static class ClutterList
    {
        /// <summary>
        /// The readonly modifier fixes only which array this field refers to; the entries inside it
        /// can still be replaced in place.
        /// </summary>
        internal static readonly string[] Names = new[]
        {
   "instanced_heathgrass_red_bal",
"instanced_mushroom_brown_bal",
"instanced_dandelionflower_blue_bal",
"instanced_heathflowers_purple_bal",
"instanced_heathflowers_pink_bal",
"instanced_heathflowers_blue_bal",
"instanced_heathflowers_yellow_bal",
"instanced_mistlands_grass_short_white_bal",
"mistlandsBush6",
"ormbunke_bal",
"seaBush6",
"seaBush8",
"seaBush9",
"seaBush10",
"seaBush11",
"instanced_brown_grass_short_bal",
"instanced_clover_bal",
"instanced_springflowers_purplewhite_bal",
"instanced_springflowers_yellow_bal",
"instanced_shrub_blue_bal",
"instanced_shrub_white_bal",
"instanced_shrub_brown_bal",
"instanced_bushleafsfruit_bal",
"instanced_dead_straw_short_bal"

        };
    }
}
