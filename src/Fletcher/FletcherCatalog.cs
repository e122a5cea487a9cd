/*
 * Builds the fixed ammo catalog from three material tables and works out crafting costs and output
 * for a chosen definition. Create fills Definitions from the tables at type initialization, and
 * ById is then built from it, so Find and Resolve are plain dictionary lookups. Costs and
 * OutputAmount check the batch range and use checked arithmetic, so bad input throws rather than
 * returning a result.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Fletcher
{
    /// <summary>
    /// Static material tables and the definitions built from them. Resolve finds an id only if
    /// AmmoDefinition uses the same form: "NORLAZO_Ammo_v2_", the family, then "_basic_" and the wood
    /// id, or the tip id, "_" and the offset id.
    /// </summary>
    internal static class FletcherCatalog
    {
        /// <summary>
        /// Upper bound on batches accepted by OutputAmount, Costs and the craft planner; the lower
        /// bound is 1.
        /// </summary>
        internal const int MaxBatches=100;

        internal static readonly AmmoMaterial[] Woods={
            new AmmoMaterial("wood","Wood",15,1,8,20),
            new AmmoMaterial("core","RoundLog",18,1,8,25),
            new AmmoMaterial("fine","FineWood",21,1,8,30),
            new AmmoMaterial("hard","HardWood_bal",24,2,8,35),
            new AmmoMaterial("ygg","YggdrasilWood",27,4,8,40),
            new AmmoMaterial("ash","Blackwood",30,5,8,45),
            new AmmoMaterial("timber","Frostwood",33,5,8,50)};

        internal static readonly AmmoMaterial[] Tips={
            new AmmoMaterial("none",null,0,1,1,0),
            new AmmoMaterial("bone","BoneFragments",21,1,4,0),
            new AmmoMaterial("flint","Flint",26,1,4,0),
            new AmmoMaterial("copper","Copper",32,1,1,0),
            new AmmoMaterial("bronze","Bronze",39,2,1,0),
            new AmmoMaterial("iron","Iron",47,2,1,0),
            new AmmoMaterial("obsidian","Obsidian",50,3,4,0),
            new AmmoMaterial("darksteel","DarkSteel_bal",55,3,1,0),
            new AmmoMaterial("silver","Silver",64,3,1,0),
            new AmmoMaterial("blackmetal","BlackMetal",73,4,1,0),
            new AmmoMaterial("carapace","Carapace",76,4,4,0),
            new AmmoMaterial("thorium","Thorium_bal",82,4,1,0),
            new AmmoMaterial("charred","CharredBone",86,5,4,0),
            new AmmoMaterial("flametal","FlametalNew",92,5,1,0),
            new AmmoMaterial("cobalt","Cobalt_bal",102,5,1,0),
            new AmmoMaterial("bloodgold","Gold",112,5,1,0)};

        /// <summary>
        /// Offsets[0] has no prefab and type None; it is the only offset a basic definition gets
        /// and the only one Resolve accepts without a tip.
        /// </summary>
        internal static readonly AmmoOffset[] Offsets={
            new AmmoOffset("none",null,OffsetDamage.None,0,1),
            new AmmoOffset("needle","Needle",OffsetDamage.Pierce,4,4),
            new AmmoOffset("lead","Lead_bal",OffsetDamage.Blunt,1,2),
            new AmmoOffset("chitin","Chitin",OffsetDamage.Slash,4,2),
            new AmmoOffset("resin","Resin",OffsetDamage.Fire,6,1),
            new AmmoOffset("frost","FreezeGland",OffsetDamage.Frost,2,3),
            new AmmoOffset("lightning","Thunderstone",OffsetDamage.Lightning,1,3),
            new AmmoOffset("poison","Guck",OffsetDamage.Poison,4,2),
            new AmmoOffset("spirit","Ectoplasm",OffsetDamage.Spirit,2,4)};

        /// <summary>
        /// Must stay above ById: static fields initialise in text order, and Index reads
        /// Definitions.
        /// </summary>
        internal static readonly List<AmmoDefinition> Definitions=Create();
        private static readonly Dictionary<string,AmmoDefinition> ById=Index();

        /// <summary>
        /// Arrow uses feathers; every other family uses leather scraps.
        /// </summary>
        internal static string Binding(AmmoFamily family)
        {
            return family==AmmoFamily.Arrow ? "Feathers" : "LeatherScraps";
        }

        internal static AmmoDefinition Find(string id)
        {
            AmmoDefinition result;
            return id!=null && ById.TryGetValue(id,out result) ? result : null;
        }

        /// <summary>
        /// A tip with no prefab means a basic definition keyed by wood, and then any offset other
        /// than None is refused. With a tip, the wood is not part of the id: Bolt, any wood, iron
        /// and chitin give "NORLAZO_Ammo_v2_Bolt_iron_chitin".
        /// </summary>
        internal static AmmoDefinition Resolve(AmmoFamily family,AmmoMaterial wood,AmmoMaterial tip,AmmoOffset offset)
        {
            if(wood==null || tip==null || offset==null)return null;
            if(tip.Prefab==null && offset.Type!=OffsetDamage.None)return null;
            bool basic=tip.Prefab==null;
            string id=basic ? "NORLAZO_Ammo_v2_"+family+"_basic_"+wood.Id
                : "NORLAZO_Ammo_v2_"+family+"_"+tip.Id+"_"+offset.Id;
            return Find(id);
        }

        private static List<AmmoDefinition> Create()
        {
            // Per family there are 7 basic definitions plus 15 tips with prefabs times 9 offsets,
            // 142 in all; the capacity of 284 fits two families.
            List<AmmoDefinition> list=new List<AmmoDefinition>(284);
            foreach(AmmoFamily family in Enum.GetValues(typeof(AmmoFamily)))
            {
                foreach(AmmoMaterial wood in Woods)list.Add(new AmmoDefinition(family,wood,Tips[0],Offsets[0]));
                // Tipped definitions all record Woods[0] as their wood; the wood actually spent is
                // passed to Costs separately.
                foreach(AmmoMaterial tip in Tips) if(tip.Prefab!=null)foreach(AmmoOffset off in Offsets)
                    list.Add(new AmmoDefinition(family,Woods[0],tip,off));
            }
            return list;
        }

        private static Dictionary<string,AmmoDefinition> Index()
        {
            Dictionary<string,AmmoDefinition> map=
                new Dictionary<string,AmmoDefinition>(StringComparer.Ordinal);
            // Add throws on a repeated id, which would fail type initialization rather than
            // silently keep one definition.
            foreach(AmmoDefinition d in Definitions)map.Add(d.Id,d);
            return map;
        }

        internal static int OutputAmount(AmmoMaterial wood,int batches)
        {
            if(wood==null || batches<1 || batches>MaxBatches)throw new ArgumentOutOfRangeException("batches");
            // Yield times batches; an overflow throws OverflowException.
            return checked(wood.Yield*batches);
        }

        internal static Dictionary<string,int> Costs(AmmoDefinition definition,AmmoMaterial wood,int batches)
        {
            if(definition==null || wood==null || batches<1 || batches>MaxBatches)throw new ArgumentOutOfRangeException("batches");
            // Only a basic definition ties the output to a particular wood; tipped ones accept any
            // wood.
            if(definition.Basic && definition.Wood.Id!=wood.Id)throw new InvalidOperationException("Basic arrow body differs from output.");
            Dictionary<string,int> costs=new Dictionary<string,int>(StringComparer.Ordinal);
            // Per batch this takes 8 wood and 2 binding, plus the tip and offset amounts; for 3
            // batches that is 24 wood and 6 binding.
            Add(costs,wood.Prefab,checked(8*batches));
            Add(costs,Binding(definition.Family),checked(2*batches));
            if(!definition.Basic)Add(costs,definition.Tip.Prefab,checked(definition.Tip.Amount*batches));
            if(definition.Offset.Prefab!=null)Add(costs,definition.Offset.Prefab,checked(definition.Offset.Amount*batches));
            return costs;
        }

        /// <summary>
        /// Merges quantities when two slots name the same prefab. It skips null or empty prefabs
        /// and non-positive amounts, which drops the None offset.
        /// </summary>
        private static void Add(Dictionary<string,int> costs,string prefab,int quantity)
        {
            if(string.IsNullOrEmpty(prefab) || quantity<=0)return;
            int current;
            costs.TryGetValue(prefab,out current);
            costs[prefab]=checked(current+quantity);
        }
    }
}
