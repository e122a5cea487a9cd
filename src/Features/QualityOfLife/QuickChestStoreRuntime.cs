/*
 * Moves whole unequipped stacks from the local player's inventory into empty slots of a stationary
 * chest. Update polls the shortcut, and StoreCurrent works only on the chest that is open. Execute
 * checks player state, chest type, distance, ward and chest access, and network ownership. It
 * guards against re-entry with _busy, and after any exception _faulted turns the feature off until
 * Reset. MoveWholeStacks maps the occupied cells, fills free slots in row-major order, and checks
 * every condition again before each item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife
{
    internal static class QuickChestStoreRuntime
    {
        private static bool _faulted;private static bool _busy;
        internal static void Reset(){_faulted=false;_busy=false;}
        internal static void Update(Player player) { if(!QuickChestStoreConfig.Active||QuickChestStoreConfig.Shortcut==null||!QuickChestStoreConfig.Shortcut.Value.IsDown())return;Execute(player,false); }
        internal static void StoreCurrent(){Execute(Player.m_localPlayer,true);}
        private static void Execute(Player player,bool requireOpen)
        {
            if(_busy||_faulted||!QuickChestStoreConfig.Active||QuickChestStoreConfig.Shortcut==null||player==null||player!=Player.m_localPlayer||Menu.IsVisible()||player.IsDead()||player.IsTeleporting()||TextInput.IsVisible())return;
            InventoryGui gui=InventoryGui.instance;if(gui!=null&&InventoryGui.IsVisible()&&gui.m_dragItem!=null)return;
            // The open chest, if any, comes from NorlazoChestQol.Current. The button path needs
            // one and stops without it.
            Container target=NorlazoChestQol.Current();if(requireOpen&&target==null)return;
            Container chest=target;
            // With no open chest, the hovered object is used, but only while the inventory screen
            // is closed.
            if(chest==null){if(InventoryGui.IsVisible())return;GameObject hover=player.GetHoverObject();chest=hover!=null?hover.GetComponentInParent<Container>():null;}
            // Containers inside carts or ships are refused, and a Piece parent is required, which
            // limits storing to built, stationary chests.
            if(chest==null||chest.GetComponentInParent<Vagon>()!=null||chest.GetComponentInParent<Ship>()!=null||chest.GetComponentInParent<Piece>()==null||chest.GetInventory()==null)return;
            // Example: a configured 10 is clamped to 8, so any squared distance above 64 is
            // rejected. Comparing squares avoids a square root.
            float maxDistance=Mathf.Clamp(QuickChestStoreConfig.MaxDistance.Value,2f,8f);if((chest.transform.position-player.transform.position).sqrMagnitude>maxDistance*maxDistance||!PrivateArea.CheckAccess(chest.transform.position,0f,false,false)||!chest.CheckAccess(player.GetPlayerID()))return;
            // A hovered chest that someone has open is left alone; the chest opened here is
            // allowed.
            if(target!=chest&&chest.IsInUse())return;
            // Writes need this client to own the chest's network object. Without ownership the
            // player gets a message and nothing moves.
            ZNetView view=chest.GetComponent<ZNetView>();if(view==null||!view.IsValid())return;if(!view.IsOwner()){player.Message(MessageHud.MessageType.Center,"Chest ownership not ready; open chest and retry");return;}
            _busy=true;
            // wasOpened is true only when the chest is the one open in the UI, and it decides
            // which checks are repeated per item.
            try{MoveWholeStacks(player,chest,view,target==chest);}
            catch(Exception exception){_faulted=true;Brivovel.Core.Diagnostics.ModLog.WarningOnce("norlazo-quickstore-fault","QuickStore disabled for this session after a transaction failure: "+exception);}
            finally{_busy=false;}
        }
        private static void MoveWholeStacks(Player player,Container chest,ZNetView view,bool wasOpened)
        {
            Inventory source=player.GetInventory();Inventory destination=chest.GetInventory();if(source==null||destination==null||source==destination)return;
            // Copies the list because moving items changes the inventory's own collection during
            // the loop.
            List<ItemDrop.ItemData> items=new List<ItemDrop.ItemData>(source.GetAllItems());
            List<ItemDrop.ItemData> occupiedItems=destination.GetAllItems();int width=destination.GetWidth();int height=destination.GetHeight();
            // The long product avoids overflow; grids larger than 512 cells, or with a zero
            // dimension, are refused.
            if(width<=0||height<=0||(long)width*height>512)return;
            bool[] occupied=new bool[width*height];
            // An item outside the grid, or two items on one cell, cancels the whole store before
            // anything moves.
            for(int i=0;i<occupiedItems.Count;i++){ItemDrop.ItemData item=occupiedItems[i];if(item==null||item.m_gridPos.x<0||item.m_gridPos.x>=width||item.m_gridPos.y<0||item.m_gridPos.y>=height)return;int index=item.m_gridPos.y*width+item.m_gridPos.x;if(occupied[index])return;occupied[index]=true;}
            int moved=0,cursor=0;
            float maxDistance=Mathf.Clamp(QuickChestStoreConfig.MaxDistance.Value,2f,8f);
            float maxDistanceSquared=maxDistance*maxDistance;
            for(int i=0;i<items.Count;i++)
            {
                if(player==null||player!=Player.m_localPlayer)break;
                ItemDrop.ItemData item=items[i];
                if(item==null||item.m_equipped||item==player.m_hiddenLeftItem||item==player.m_hiddenRightItem||item.m_stack<1||!source.ContainsItem(item))continue;
                if(item.m_customData!=null&&item.m_customData.Count>0)continue;
                // Stops at the first item where the player, chest, ownership, grid size, open
                // state, distance or access no longer match the state checked at the start.
                if(player==null||player!=Player.m_localPlayer||player.IsDead()||player.IsTeleporting()||view==null||chest==null||!view.IsValid()||!view.IsOwner()||chest.GetInventory()!=destination||player.GetInventory()!=source||destination.GetWidth()!=width||destination.GetHeight()!=height||(wasOpened?NorlazoChestQol.Current()!=chest:chest.IsInUse()||InventoryGui.IsVisible())||(chest.transform.position-player.transform.position).sqrMagnitude>maxDistanceSquared||!chest.CheckAccess(player.GetPlayerID())||!PrivateArea.CheckAccess(chest.transform.position,0f,false,false))
                    break;
                while(cursor<occupied.Length&&occupied[cursor])cursor++;
                if(cursor>=occupied.Length)break;
                int index=cursor;
                // The cursor becomes a cell: with width 8, index 10 is x 2, y 1. If the cell is
                // taken after all, it is marked and i-- retries the same item on the next free
                // cell.
                if(destination.GetItemAt(index%width,index/width)!=null){occupied[index]=true;i--;continue;}
                int stack=item.m_stack;
                // A failed move leaves the cell free, so the next item tries the same slot.
                if(destination.MoveItemToThis(source,item,stack,index%width,index/width)){occupied[index]=true;moved++;continue;}
            }
            // The count is in whole stacks moved, not individual items.
            player.Message(MessageHud.MessageType.Center,moved>0?"Quick Store: "+moved+" stacks":"Quick Store: no eligible stacks or free slots");
        }
    }
}
