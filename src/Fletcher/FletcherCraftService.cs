/*
 * Plans and performs one fletching craft for the local player at a fletcher station. Plan checks
 * access, batch range, asset availability and station level. It then allocates the inputs from
 * inventory stacks and tests that the output fits in a scratch copy of the inventory. Commit
 * reruns Plan, removes the planned amounts and adds the output on the live inventory, restoring a
 * snapshot if any step fails. Each result comes back as a bool plus a localized message in error.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;

namespace Brivovel.Fletcher
{
    internal static class FletcherCraftService
    {
        /// <summary>
        /// Set only during Commit's mutation phase, so a nested Commit call returns the busy
        /// message instead of touching the same inventory.
        /// </summary>
        private static bool _committing;

        internal static bool IsStation(CraftingStation s)
        {
            if(s==null)return false;
            const string root="piece_fletcher_bal";
            string name=s.gameObject.name;
            if(string.Equals(name,root,StringComparison.Ordinal))return true;
            if(string.IsNullOrEmpty(name) || name.Length<=root.Length ||
               string.CompareOrdinal(name,0,root,0,root.Length)!=0)return false;
            const string suffix="(Clone)";
            // Accepts the exact root name or the root followed by one or more whole "(Clone)"
            // suffixes: "piece_fletcher_bal(Clone)(Clone)" passes, while
            // "piece_fletcher_bal(Clone" or "piece_fletcher_bal2" fails.
            for(int pos=root.Length;pos<name.Length;pos+=suffix.Length)
                if(name.Length-pos<suffix.Length || string.CompareOrdinal(name,pos,suffix,0,suffix.Length)!=0)return false;
            return true;
        }

        internal static bool Usable(Player player,CraftingStation station)
        {
            return FeatureGate.Enabled(RuntimeFeature.Crafting) && FeatureGate.Enabled(RuntimeFeature.Building) &&
                   player!=null && player==Player.m_localPlayer && IsStation(station) &&
                   player.GetCurrentCraftingStation()==station && !player.IsDead() && !player.IsTeleporting() &&
                   Vector3.Distance(player.transform.position,station.transform.position)<=station.m_useDistance &&
                   PrivateArea.CheckAccess(station.transform.position,0,false,false) && station.CheckUsable(player,false);
        }

        internal static string PrefabId(ItemDrop.ItemData item)
        {
            // Items without a drop prefab give null and so never match a cost or an output id.
            return item!=null && item.m_dropPrefab!=null ? item.m_dropPrefab.name : null;
        }

        /// <summary>
        /// removals maps each inventory item to the amount to take from it. On failure it may be
        /// partly filled and error names the first problem; on success error is empty.
        /// </summary>
        internal static bool Plan(Player player,CraftingStation station,
            AmmoDefinition definition,AmmoMaterial wood,int batches,
            out Dictionary<ItemDrop.ItemData,int> removals,out string error)
        {
            removals=new Dictionary<ItemDrop.ItemData,int>();
            error="";
            if(!Usable(player,station)){error=FletcherText.T("unusable");return false;}
            if(definition==null || wood==null || batches<1 || batches>FletcherCatalog.MaxBatches ||
               (definition.Basic && definition.Wood.Id!=wood.Id)){error=FletcherText.T("batch");return false;}
            if(!FletcherPrefabService.Available(definition)){error=FletcherText.T("assets");return false;}
            if(station.GetLevel(true)<definition.Level){error=FletcherText.T("level")+" "+
                definition.Level;return false;}
            Inventory inv=player.GetInventory();
            if(inv==null){error=FletcherText.T("unusable");return false;}

            Dictionary<string,int> costs=FletcherCatalog.Costs(definition,wood,batches);
            foreach(KeyValuePair<string,int> cost in costs)
            {
                int missing=cost.Value;
                // Takes from stacks in inventory order until the cost is met, so one cost may span
                // several stacks.
                foreach(ItemDrop.ItemData item in inv.GetAllItems())
                {
                    if(PrefabId(item)!=cost.Key)continue;
                    int used=Math.Min(missing,item.m_stack);
                    if(used<=0)continue;
                    int prior;removals.TryGetValue(item,out prior);
                    removals[item]=prior+used;
                    missing-=used;
                    if(missing==0)break;
                }
                if(missing>0){error=FletcherText.T("missing")+" "+cost.Key+" ("+missing+")";return false;}
            }

            // The scratch inventory has the same size and holds clones of every stack less its
            // planned removal, with emptied stacks left out. The fit test thus sees the space the
            // removals will free without touching the real items.
            Inventory capacity=new Inventory("Fletcher capacity",null,inv.GetWidth(),inv.GetHeight());
            foreach(ItemDrop.ItemData item in inv.GetAllItems())
            {
                ItemDrop.ItemData residual=item.Clone();
                int used;removals.TryGetValue(item,out used);
                residual.m_stack-=used;
                if(residual.m_stack>0)capacity.GetAllItems().Add(residual);
            }
            if(!AddOutput(capacity,definition,FletcherCatalog.OutputAmount(wood,batches))){
                error=FletcherText.T("full");return false;}
            return true;
        }

        internal static bool Commit(Player player,CraftingStation station,
            AmmoDefinition definition,AmmoMaterial wood,int batches,out string error)
        {
            error="";
            if(_committing){error=FletcherText.T("busy");return false;}
            Dictionary<ItemDrop.ItemData,int> removals;
            // Planning here checks the inventory as it is now and yields the removals used below.
            if(!Plan(player,station,definition,wood,batches,out removals,out error))return false;
            Inventory inv=player.GetInventory();
            if(inv==null){error=FletcherText.T("unusable");return false;}

            // Snapshot of the item list, each stack size and each grid position, taken before any
            // change so the catch block can rebuild the inventory.
            List<ItemDrop.ItemData> originals=new List<ItemDrop.ItemData>(inv.GetAllItems());
            Dictionary<ItemDrop.ItemData,int> stacks=
                new Dictionary<ItemDrop.ItemData,int>();
            Dictionary<ItemDrop.ItemData,Vector2i> positions=
                new Dictionary<ItemDrop.ItemData,Vector2i>();
            foreach(ItemDrop.ItemData item in originals){stacks[item]=item.m_stack;positions[item]=item.m_gridPos;}
            _committing=true;
            try
            {
                foreach(KeyValuePair<ItemDrop.ItemData,int> remove in removals)
                {
                    int before=remove.Key.m_stack;
                    if(!inv.RemoveItem(remove.Key,remove.Value))
                        throw new InvalidOperationException("Input removal failed.");
                    // An item that RemoveItem emptied is no longer contained, so its remaining
                    // count is taken as zero before comparing with the planned amount.
                    int after=inv.ContainsItem(remove.Key) ? remove.Key.m_stack : 0;
                    if(before-after!=remove.Value)throw new InvalidOperationException("Input removal amount changed.");
                }
                if(!AddOutput(inv,definition,FletcherCatalog.OutputAmount(wood,batches)))
                    throw new InvalidOperationException("Output insertion failed.");
                error=FletcherText.T("done");
                return true;
            }
            catch(Exception ex)
            {
                // Rebuilds the list from the snapshot, which also drops any output stacks added
                // before the failure.
                inv.GetAllItems().Clear();
                foreach(ItemDrop.ItemData item in originals)
                {
                    item.m_stack=stacks[item];
                    item.m_gridPos=positions[item];
                    inv.GetAllItems().Add(item);
                }
                inv.Changed(false,false);
                error=FletcherText.T("rollback")+" "+ex.Message;
                return false;
            }
            finally{_committing=false;}
        }

        private static bool AddOutput(Inventory inv,AmmoDefinition definition,int amount)
        {
            int before=CountOutput(inv,definition.Id);
            int remaining=amount;
            while(remaining>0)
            {
                // Adds in stacks of at most 200, so 450 becomes 200, 200 and 50.
                int chunk=Math.Min(200,remaining);
                if(!inv.AddItem(FletcherPrefabService.MakeOutput(definition,chunk,null)))return false;
                remaining-=chunk;
            }
            // Success needs the counted increase to equal amount exactly, not just every AddItem
            // call to succeed.
            return CountOutput(inv,definition.Id)-before==amount;
        }

        private static int CountOutput(Inventory inv,string id)
        {
            int count=0;
            // Output stacks are recognised by a drop prefab name equal to the definition id; the
            // sum is checked for overflow.
            foreach(ItemDrop.ItemData item in inv.GetAllItems())
                if(PrefabId(item)==id)count=checked(count+item.m_stack);
            return count;
        }
    }
}
