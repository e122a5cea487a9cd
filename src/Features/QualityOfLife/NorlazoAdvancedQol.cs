/*
 * Adds three optional gameplay tweaks that share one group of server-synced settings: a pierce
 * weak spot on listed creature head bones, one deterministic blue mushroom pickable in newly
 * generated cave rooms, and a Hoe build entry that undoes terrain edits around the placement
 * ghost. NorlazoAdvancedQol binds the settings and forwards session resets, and each feature class
 * keeps its own `_faulted` latch, so the first exception disables only that feature until its
 * Reset runs. Harmony patches on `Character.Awake`, `DungeonGenerator.PlaceRoom` and
 * `Player.TryPlacePiece` call into the feature classes.
 */
using BepInEx.Configuration;
using Brivovel.Core;
using UnityEngine;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Compatibility;

namespace Brivovel.Features.QualityOfLife
{
    /// <summary>
    /// Holds the shared config entries. Initialize must run before any feature reads them, and
    /// every reader checks for null first.
    /// </summary>
    internal static class NorlazoAdvancedQol
    {
        internal static ConfigEntry<bool> Headshots, CaveSpawn, TerrainReset;
        internal static ConfigEntry<float> CaveChance, ResetRadius;
        /// <summary>
        /// Binds the five entries in one section and registers each one with ServerSyncBridge.
        /// CaveChance is limited to 0..1 and ResetRadius to 0.5..8.
        /// </summary>
        internal static void Initialize(Launch plugin)
        {
            // The handler is removed before it is added, so calling Initialize again still leaves
            // exactly one subscription.
            Headshots=Brivovel.Core.Configuration.ConfigurationManagerIntegration.Bind(plugin.Config,"27 - Quality of Life - Advanced","Enable Head Weak Spots",true,"Native Pierce weak spots on supported creature head bones. Rejoin after changing; requires identical configuration on all peers.",20,false,null,false,null,null,false);CaveSpawn=Brivovel.Core.Configuration.ConfigurationManagerIntegration.Bind(plugin.Config,"27 - Quality of Life - Advanced","Natural Blue Mushrooms In Frost Caves",true,"Spawn the authored NORLAZO blue mushroom pickable in newly generated cave rooms only; no regeneration of old caves.",19,false,null,false,null,null,false);CaveChance=Brivovel.Core.Configuration.ConfigurationManagerIntegration.Bind(plugin.Config,"27 - Quality of Life - Advanced","Cave Mushroom Room Chance",0.25f,"Deterministic chance per suitable Frost Cave room.",18,false,new AcceptableValueRange<float>(0,1),false,null,null,false);TerrainReset=Brivovel.Core.Configuration.ConfigurationManagerIntegration.Bind(plugin.Config,"27 - Quality of Life - Advanced","Enable Terrain Reset",true,"Adds Reset Terrain to the Hoe build menu. Resets modern player terrain edits within the configured radius, subject to ward and terrain ownership. Does not remove legacy or authored terrain modifiers.",15,false,null,false,null,null,false);ResetRadius=Brivovel.Core.Configuration.ConfigurationManagerIntegration.Bind(plugin.Config,"27 - Quality of Life - Advanced","Terrain Reset Radius",2f,"Maximum radius of each explicit terrain reset.",14,false,new AcceptableValueRange<float>(.5f,8),false,null,null,false);Brivovel.Core.Configuration.ServerSyncBridge.AddConfigEntry(Headshots);Brivovel.Core.Configuration.ServerSyncBridge.AddConfigEntry(CaveSpawn);Brivovel.Core.Configuration.ServerSyncBridge.AddConfigEntry(CaveChance);Brivovel.Core.Configuration.ServerSyncBridge.AddConfigEntry(TerrainReset);Brivovel.Core.Configuration.ServerSyncBridge.AddConfigEntry(ResetRadius);TerrainReset.SettingChanged-=TerrainResetChanged;TerrainReset.SettingChanged+=TerrainResetChanged;
        }
        /// <summary>
        /// Toggling TerrainReset does not edit the Hoe menu here. It hands ReconcileCurrent to the
        /// coordinator, which adds or removes the menu piece.
        /// </summary>
        private static void TerrainResetChanged(object sender,System.EventArgs args)=>Brivovel.Core.Configuration.SynchronizedConfigRuntimeCoordinator.Request(NorlazoTerrainRestore.ReconcileCurrent);
        /// <summary>
        /// Safe before Initialize: with no entry bound there is nothing to detach.
        /// </summary>
        internal static void ResetConfig(){if(TerrainReset!=null)TerrainReset.SettingChanged-=TerrainResetChanged;}
        internal static void Reset(){NorlazoCaveMushrooms.Reset();NorlazoHeadWeakSpots.Reset();NorlazoTerrainRestore.Reset();}
    }

    /// <summary>
    /// Gives creatures a sphere collider on the head bone, registered as an extra WeakSpot that
    /// takes pierce damage as Weak.
    /// </summary>
    internal static class NorlazoHeadWeakSpots
    {
        /// <summary>
        /// Maps an exact prefab name (ordinal, case-sensitive) to a transform path below the
        /// creature root. Prefabs missing from this table never get a spot.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string,string> Bones=new System.Collections.Generic.Dictionary<string,string>(System.StringComparer.Ordinal){
            {"Greydwarf","Visual/Armature.001/root/spine1/spine2/spine3/head"},{"Greydwarf_Shaman","Visual/Armature.001/root/spine1/spine2/spine3/head"},{"Greydwarf_Elite","Visual/Armature.001/root/spine1/spine2/spine3/head"},{"Greyling","Visual/Armature.001/root/spine1/spine2/spine3/head"},{"Deer","Visual/CG/Pelvis/Spine/Spine1/Spine2/Neck/Neck1/Head"},{"Boar","Visual/CG/Pelvis/Spine/Spine1/Spine2/Neck/Head"},{"Neck","Visual/Armature/Hips/Spine/Spine1/Neck/Head"},{"Wolf","Visual/WolfSmooth/CG/Pelvis/Spine/Spine1/Spine2/Neck/Head"},{"Hatchling","Visual/Hatchling_mountain/Armature/Root/Spine1/Spine2/Neck1/Neck2/Neck3/Head"},{"Fenring","Visual/Armature/Root/Hips/Spine/Spine1/Spine2/Neck/Head"},{"Fenring_Cultist","Visual/Armature/Root/Hips/Spine/Spine1/Spine2/Neck/Head"},{"Serpent","Visual/Armature/Root/Main/Tail2/Tail1/Head"},{"Goblin","Visual/Armature/Root/spine1/spine2/spine3/neck/head"},{"GoblinArcher","Visual/Armature/Root/spine1/spine2/spine3/neck/head"},{"GoblinShaman","Visual/Armature/Root/Root2/Hip/Spine1/Spine2/Spine3/Neck/Head"},{"GoblinBrute","Visual/Armature/Root/Hip2/Hip/Spine1/Spine2/Spine3/Neck/Neck2/Head"},{"Lox","Visual/offset/Armature/Root/Hip/spine1/Spine2/Neck/Head"},{"Lox_Calf","Visual/offset/Armature/Root/Hip/spine1/Spine2/Neck/Head"},{"Draugr","Visual/_draugr_base/Armature/Hips/Spine0/Spine1/Spine2/Head"},{"Draugr_Elite","Visual/_draugr_base/Armature/Hips/Spine0/Spine1/Spine2/Head"},{"Dverger","Visual/Armature/Root/hip/spine1/spine2/spine3/neck/head"},{"DvergerMage","Visual/Armature/Root/hip/spine1/spine2/spine3/neck/head"}};
        /// <summary>
        /// `_enabledForScene` is false until BeginScene runs, so Prepare does nothing before that
        /// call.
        /// </summary>
        private static bool _faulted,_enabledForScene;
        /// <summary>
        /// Enabled only when the setting exists and is true, and no plugin with the id
        /// "Revel.Headshots" is loaded.
        /// </summary>
        internal static void BeginScene(){_enabledForScene=NorlazoAdvancedQol.Headshots!=null&&NorlazoAdvancedQol.Headshots.Value&&!RiverheimCompatibilityService.IsPluginLoaded("Revel.Headshots");}
        internal static void Reset(){_faulted=false;_enabledForScene=false;}
        /// <summary>
        /// Gives every creature prefab of the scene its spot, so spawned instances carry it.
        /// </summary>
        internal static void PrepareScene(ZNetScene scene){if(scene==null||scene.m_prefabs==null)return;foreach(GameObject prefab in scene.m_prefabs){Character c=prefab!=null?prefab.GetComponent<Character>():null;if(c!=null)Prepare(c);}}
        /// <summary>
        /// An ignored collision pair is not copied with the prefab, so each instance sets its own
        /// between its spot and its body collider.
        /// </summary>
        internal static void BindInstanceCollision(Character c){if(c==null||c.m_collider==null||c.m_weakSpots==null)return;foreach(var s in c.m_weakSpots)if(s!=null&&s.m_collider!=null&&s.m_collider.name=="NORLAZO_HeadWeakSpot")Physics.IgnoreCollision(s.m_collider,c.m_collider,true);}
        /// <summary>
        /// Returns early on players, unlisted prefabs, a disabled scene or an earlier fault. Any
        /// failure destroys the half-built child and latches `_faulted`.
        /// </summary>
        internal static void Prepare(Character c)
        {
            if(_faulted||!_enabledForScene||c==null||c is Player)return;string b;if(!Bones.TryGetValue(Utils.GetPrefabName(c.gameObject),out b))return;GameObject g=null;
            try
            {
                // Idempotent: it stops if the head already has the named child, for example an
                // instance cloned from a prefab prepared in PrepareScene. It also stops if an
                // existing weak spot collider already sits under the head, or if the bone path or
                // body collider is missing.
                Transform h=c.transform.Find(b);if(h==null||c.m_collider==null||h.Find("NORLAZO_HeadWeakSpot")!=null)return;var s=c.m_weakSpots??new WeakSpot[0];for(int i=0;i<s.Length;i++)if(s[i]!=null&&s[i].m_collider!=null&&s[i].m_collider.transform.IsChildOf(h))return;
                // A SphereCollider's radius is scaled by the largest absolute axis of its
                // transform's world scale. Dividing by this value turns the wanted world radius
                // into a local one.
                float d=Mathf.Max(Mathf.Abs(h.lossyScale.x),Mathf.Max(Mathf.Abs(h.lossyScale.y),Mathf.Abs(h.lossyScale.z)));
                // A near-zero scale would make the division below explode. The weak spot count is
                // also kept under short.MaxValue.
                if(d<.001f||s.Length>=short.MaxValue)return;
                // Parenting with worldPositionStays false centres the sphere on the bone. The body
                // collider's layer is copied so the spot is on the same physics layer as the body.
                g=new GameObject("NORLAZO_HeadWeakSpot");g.transform.SetParent(h,false);g.layer=c.m_collider.gameObject.layer;
                // World radius is 0.55 × body radius × body x-scale, clamped to 0.12..1.2.
                // Example: body radius 0.5 at scale 1 gives 0.275; radius 0.1 gives 0.055, which
                // is raised to 0.12. With a head scale of 0.01, local radius 0.275 becomes 27.5.
                var sp=g.AddComponent<SphereCollider>();sp.radius=Mathf.Clamp(c.m_collider.radius*Mathf.Abs(c.m_collider.transform.lossyScale.x)*.55f,.12f,1.2f)/d;sp.isTrigger=false;
                // Ignoring the spot-to-body pair stops the sphere from colliding with its own
                // body. The spot starts from the body's modifiers with only pierce changed.
                Physics.IgnoreCollision(sp,c.m_collider,true);var m=c.m_damageModifiers;m.m_pierce=HitData.DamageModifier.Weak;
                // The array is replaced by one that is one slot longer with the new spot last.
                // Existing spots keep their order.
                var m2=new WeakSpot[s.Length+1];System.Array.Copy(s,m2,s.Length);m2[s.Length]=new WeakSpot{m_collider=sp,m_damageModifiers=m};c.m_weakSpots=m2;
            }
            catch(System.Exception e){if(g!=null)Object.Destroy(g);_faulted=true;ModLog.WarningOnce("norlazo-headspot-fault","Head weak spot creation stopped for this session: "+e.Message);}
        }
    }
    /// <summary>
    /// Runs after every Character Awake. A prefab already prepared gives its instances the child,
    /// so the h.Find check makes this call return without adding a second spot.
    /// </summary>
    [Brivovel.Core.OptionalHarmonyPatch]
    [HarmonyLib.HarmonyPatch(typeof(Character),"Awake")]
    internal static class NorlazoHeadWeakSpotPatch{private static void Postfix(Character __instance)=>NorlazoHeadWeakSpots.Prepare(__instance);}

    /// <summary>
    /// Places the pickable only on the server, while the cave generator places a room.
    /// </summary>
    internal static class NorlazoCaveMushrooms
    {
        private static bool _faulted;
        internal static void Reset(){_faulted=false;}
        internal static void Place(DungeonGenerator dungeon,Room room,Vector3 position,ZoneSystem.SpawnMode mode)
        {
            // Every condition must hold: setting on, server, Full or Ghost spawn mode, room in a
            // valid scene, dungeon prefab "DG_Cave", and ExpandWorldOwnership not owning
            // "Dungeon". Otherwise nothing happens.
            if(!_faulted&&NorlazoAdvancedQol.CaveSpawn!=null&&NorlazoAdvancedQol.CaveSpawn.Value&&room!=null&&dungeon!=null&&ZNet.instance!=null&&ZNet.instance.IsServer()&&ZNetScene.instance!=null&&(mode==ZoneSystem.SpawnMode.Full||mode==ZoneSystem.SpawnMode.Ghost)&&room.gameObject.scene.IsValid()&&Utils.GetPrefabName(dungeon.gameObject)=="DG_Cave"&&!ExpandWorldOwnership.Owns("Dungeon"))
                try
                {
                    // Position is rounded to 0.1 units, multiplied by three constants and XORed;
                    // the unsigned value mod 10000 gives a bucket from 0 to 9999. With chance
                    // 0.25, buckets 0..2499 place a mushroom, so the same room position always
                    // gives the same answer. Rooms smaller than 3×2×3 are skipped.
                    int hash=Mathf.RoundToInt(position.x*10)*73856093^Mathf.RoundToInt(position.y*10)*19349663^Mathf.RoundToInt(position.z*10)*83492791;if((float)((uint)hash%10000u)>=NorlazoAdvancedQol.CaveChance.Value*10000f)return;var prefab=ZNetScene.instance.GetPrefab("Pickable_Mushroom_blue_bal");if(prefab==null||prefab.GetComponent<Pickable>()==null||prefab.GetComponent<Pickable>().m_itemPrefab==null||prefab.GetComponent<ZNetView>()==null)return;Vector3Int size=room.m_size;if(size.x<3||size.z<3||size.y<2)return;int mask=LayerMask.GetMask("Default","static_solid","piece");RaycastHit hit;
                    // Probe i picks its corner from its bits: bit 0 sets the x sign, bit 1 the z
                    // sign. The offset is min(2, size × 0.2), so a room 5 wide probes at ±1. The
                    // start height is min(size.y × 0.4, 3) in room space.
                    for(int i=0;i<4;i++){float x=((i&1)==0?-1:1)*Mathf.Min(2,size.x*.2f),z=((i&2)==0?-1:1)*Mathf.Min(2,size.z*.2f);Vector3 start=room.transform.TransformPoint(new Vector3(x,Mathf.Min(size.y*.4f,3),z));
                        // A probe counts only if it hits a collider inside this room, facing
                        // mostly upward (normal.y ≥ 0.8), within min(size.y, 8). Unity's Random
                        // state is restored afterwards, so the generator's random sequence is
                        // unchanged.
                        if(!Physics.Raycast(start,Vector3.down,out hit,Mathf.Min(size.y,8),mask,QueryTriggerInteraction.Ignore)||hit.collider==null||!hit.collider.transform.IsChildOf(room.transform)||hit.normal.y<.8f)continue;var prior=UnityEngine.Random.state;try{
                            // Full mode spawns the pickable 5 cm above the hit. Ghost mode spawns
                            // it inside ghost init, calling Start/FinishGhostInit only if not
                            // already inside it, then destroys the local object. If the private
                            // static bool field is missing, Place exits.
                            if(mode==ZoneSystem.SpawnMode.Full)Object.Instantiate(prefab,hit.point+Vector3.up*.05f,Quaternion.identity);
                            else{var field=HarmonyLib.AccessTools.Field(typeof(ZNetView),"m_ghostInit");if(field==null||!field.IsStatic||field.FieldType!=typeof(bool))return;bool ownsGhostInit=!(bool)field.GetValue(null);GameObject ghost=null;if(ownsGhostInit)ZNetView.StartGhostInit();try{ghost=Object.Instantiate(prefab,hit.point+Vector3.up*.05f,Quaternion.identity);}finally{if(ownsGhostInit)ZNetView.FinishGhostInit();if(ghost!=null)Object.Destroy(ghost);}}
                        }finally{UnityEngine.Random.state=prior;}
                        // The first usable probe ends the call, so each room gets at most one
                        // pickable.
                        return;
                    }
                }
                catch(System.Exception e){_faulted=true;ModLog.WarningOnce("norlazo-cave-mushrooms-fault","Cave mushroom placement stopped: "+e.Message);}
        }
    }
    /// <summary>
    /// Hooks PlaceRoom after the generator has placed a room, so the new Room and its position can
    /// be passed to Place.
    /// </summary>
    [Brivovel.Core.OptionalHarmonyPatch]
    [HarmonyLib.HarmonyPatch]
    internal static class NorlazoCaveMushroomRoomPatch
    {
        private static System.Reflection.MethodBase TargetMethod()
        {
            // Several members may share the name PlaceRoom. The overload is picked by return type
            // and parameter shape.
            foreach(var m in typeof(DungeonGenerator).GetMethods(System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic))
            {
                if(m.Name!="PlaceRoom"||m.ReturnType!=typeof(Room))continue;
                // RoomData and RoomConnection are matched by type name only, and the other three
                // parameters by exact type. The first match wins.
                var p=m.GetParameters();if(p.Length==5&&p[0].ParameterType.Name=="RoomData"&&p[1].ParameterType==typeof(Vector3)&&p[2].ParameterType==typeof(Quaternion)&&p[3].ParameterType.Name=="RoomConnection"&&p[4].ParameterType==typeof(ZoneSystem.SpawnMode))return m;
            }
            return null;
        }
        /// <summary>
        /// Harmony's positional names: `__1` is the Vector3 argument and `__4` the SpawnMode;
        /// `__result` is the Room that was placed.
        /// </summary>
        private static void Postfix(DungeonGenerator __instance,Room __result,Vector3 __1,ZoneSystem.SpawnMode __4)=>NorlazoCaveMushrooms.Place(__instance,__result,__1,__4);
    }

    /// <summary>
    /// Offers a Hoe build entry that places nothing itself. The placement prefix sends it to
    /// TryReset, which clears player height and paint edits owned by this client.
    /// </summary>
    internal static class NorlazoTerrainRestore
    {
        internal const string Id="NORLAZO_TerrainReset_bal";
        /// <summary>
        /// `_piece` is one clone shared by every table. Tables records each table it joined, so
        /// Reset can take it out again.
        /// </summary>
        private static bool _faulted;private static GameObject _piece;private static readonly System.Collections.Generic.List<PieceTable> Tables=new System.Collections.Generic.List<PieceTable>(2);
        internal static bool IsResetPiece(Piece piece)=>piece!=null&&Utils.GetPrefabName(piece.gameObject)==Id;
        /// <summary>
        /// Removes the clone from every recorded table before destroying it, so no menu keeps a
        /// destroyed object. Clears the fault latch.
        /// </summary>
        internal static void Reset(){foreach(var table in Tables)if(table!=null&&table.m_pieces!=null&&_piece!=null)table.m_pieces.Remove(_piece);Tables.Clear();if(_piece!=null)Object.Destroy(_piece);_piece=null;_faulted=false;}
        /// <summary>
        /// Both the ObjectDB item and the ZNetScene prefab are reconciled. If they share one table,
        /// the Contains check keeps a single entry.
        /// </summary>
        internal static void ReconcileCurrent(){Reconcile(ObjectDB.instance);if(ZNetScene.instance!=null)ReconcileTool(ZNetScene.instance.GetPrefab("Hoe"));}
        internal static void Reconcile(ObjectDB db){if(db!=null)ReconcileTool(db.GetItemPrefab("Hoe"));}
        internal static void ReconcileTool(GameObject hoe)
        {
            if(_faulted)return;
            try
            {
                var tool=hoe!=null?hoe.GetComponent<ItemDrop>():null;var table=tool!=null&&tool.m_itemData!=null&&tool.m_itemData.m_shared!=null?tool.m_itemData.m_shared.m_buildPieces:null;if(table==null||table.m_pieces==null)return;if(!Tables.Contains(table))Tables.Add(table);
                // The piece is listed only while the setting is on and the placement prefix
                // reports healthy. Otherwise it is removed from this table.
                if(NorlazoAdvancedQol.TerrainReset==null||!NorlazoAdvancedQol.TerrainReset.Value||!Brivovel.Core.Diagnostics.HarmonyPatchHealthService.IsAvailable(typeof(NorlazoTerrainResetPlacementPatch))){if(_piece!=null)table.m_pieces.Remove(_piece);return;}
                if(_piece==null)
                {
                    // The template is the first Hoe piece with a TerrainOp and no resource cost.
                    // Without one, the entry is not created.
                    GameObject template=null;foreach(var p in table.m_pieces)if(p!=null&&p.GetComponent<TerrainOp>()!=null&&p.GetComponent<Piece>()!=null&&(p.GetComponent<Piece>().m_resources==null||p.GetComponent<Piece>().m_resources.Length==0)){template=p;break;}if(template==null){ModLog.WarningOnce("norlazo-terrain-menu-template","Terrain reset: no cost-free native Hoe operation available.");return;}
                    _piece=Brivovel.Core.Runtime.PrefabCloneService.Clone(template,Id,false,true);if(_piece==null)return;var piece=_piece.GetComponent<Piece>();piece.m_name="$tag_norlazo_terrain_reset";piece.m_description="$tag_norlazo_terrain_reset_description";piece.m_resources=new Piece.Requirement[0];
                    // The clone keeps the template's look but loses every TerrainOp and ZNetView,
                    // including inactive children, so placing it cannot change terrain or create a
                    // network object.
                    foreach(TerrainOp op in _piece.GetComponentsInChildren<TerrainOp>(true))Object.DestroyImmediate(op);foreach(ZNetView view in _piece.GetComponentsInChildren<ZNetView>(true))Object.DestroyImmediate(view);
                }
                if(!table.m_pieces.Contains(_piece))table.m_pieces.Add(_piece);
            }
            catch(System.Exception e){Reset();_faulted=true;ModLog.WarningOnce("norlazo-terrain-menu-fault","Terrain reset menu unavailable: "+e.Message);}
        }
        internal static bool TryReset(Player p)
        {
            // Only the local, living player, in place mode with no menu, console or text input
            // open, and with a Valid placement ghost.
            if(_faulted||NorlazoAdvancedQol.TerrainReset==null||!NorlazoAdvancedQol.TerrainReset.Value||p==null||p!=Player.m_localPlayer||p.IsDead()||p.IsTeleporting()||!p.InPlaceMode()||Game.IsPaused()||InventoryGui.IsVisible()||Menu.IsVisible()||Console.IsVisible()||TextInput.IsVisible()||p.m_placementGhost==null||p.m_placementStatus!=Player.PlacementStatus.Valid)return false;
            // A Hoe or BlackMetalHoe_bal must be in the right hand. A ghost more than 10 m away
            // (squared distance 100) is refused. A non-finite radius is refused, and a finite one
            // is clamped to 0.5..8.
            var item=p.m_rightItem;if(item==null||item.m_dropPrefab==null)return false;string prefabName=Utils.GetPrefabName(item.m_dropPrefab);if(prefabName!="Hoe"&&prefabName!="BlackMetalHoe_bal")return false;var center=p.m_placementGhost.transform.position;if((center-p.transform.position).sqrMagnitude>100)return false;float rawRadius=NorlazoAdvancedQol.ResetRadius.Value;if(float.IsNaN(rawRadius)||float.IsInfinity(rawRadius))return false;
            try{bool result=Restore(center,Mathf.Clamp(rawRadius,.5f,8));if(!result)p.Message(MessageHud.MessageType.Center,"No editable terrain changes, or terrain access/ownership denied");return result;}
            catch(System.Exception e){_faulted=true;ModLog.WarningOnce("norlazo-terrain-reset-fault","Terrain reset stopped for this session: "+e.Message);return false;}
        }
        /// <summary>
        /// Checks the array sizes before any indexing: width 1..512, positive finite scale, (w+1)²
        /// entries for vertex arrays and w² for paint arrays. Example: w = 64 needs 4225 and 4096.
        /// </summary>
        private static bool ValidCompiler(Heightmap map,TerrainComp comp)
        {
            int width=comp.m_width;if(width<=0||width>512||map.m_scale<=0||float.IsNaN(map.m_scale)||float.IsInfinity(map.m_scale))return false;int vertices=(width+1)*(width+1);
            return comp.m_modifiedHeight!=null&&comp.m_modifiedHeight.Length==vertices&&comp.m_levelDelta!=null&&comp.m_levelDelta.Length==vertices&&comp.m_smoothDelta!=null&&comp.m_smoothDelta.Length==vertices&&comp.m_modifiedPaint!=null&&comp.m_modifiedPaint.Length==width*width&&comp.m_paintMask!=null&&comp.m_paintMask.Length==width*width;
        }
        private struct HeightBackup{internal int Index;internal float Level,Smooth;}
        private struct PaintBackup{internal int Index;internal Color Color;}
        private static bool Restore(Vector3 center,float radius)
        {
            // Fails on ward access, or if any found compiler is uninitialized, not owned, or
            // invalid. This check covers every map before any is changed, so a reset across maps
            // happens fully or not at all. Maps with no compiler have no edits and pass.
            if(!PrivateArea.CheckAccess(center,radius,false,false))return false;bool changed=false;var maps=new System.Collections.Generic.List<Heightmap>();Heightmap.FindHeightmap(center,radius,maps);foreach(var m in maps){var c=m==null?null:TerrainComp.FindTerrainCompiler(m.transform.position);if(c!=null&&(!c.m_initialized||!c.IsOwner()||!ValidCompiler(m,c)))return false;}
            foreach(var m in maps)
            {
                // vr is the radius in vertex units. Example: radius 2 at scale 1 gives vr = 2, so
                // a 5×5 block, clipped to the grid, is scanned, and vertices with distance² above
                // 4 are skipped.
                if(m==null)continue;var comp=TerrainComp.FindTerrainCompiler(m.transform.position);if(comp==null||!comp.m_initialized||!comp.IsOwner())continue;int w=comp.m_width;if(!ValidCompiler(m,comp))return false;int cols=w+1;int vx,vz;m.WorldToVertex(center,out vx,out vz);int mx,mz;m.WorldToVertexMask(center,out mx,out mz);float vr=radius/m.m_scale;float vr2=vr*vr;int r=Mathf.CeilToInt(vr);bool mapChanged=false;
                var heightBackup=new System.Collections.Generic.List<HeightBackup>();var paintBackup=new System.Collections.Generic.List<PaintBackup>();
                try
                {
                    // Vertices run 0..w in each axis, row-major with stride w+1. Only vertices
                    // marked modified within the circle are cleared, after their level and smooth
                    // values are saved.
                    for(int z=Mathf.Max(0,vz-r);z<=Mathf.Min(w,vz+r);z++)for(int x=Mathf.Max(0,vx-r);x<=Mathf.Min(w,vx+r);x++)
                    {int i=z*cols+x;float dx=x-vx,dz=z-vz;if(!comp.m_modifiedHeight[i]||dx*dx+dz*dz>vr2)continue;
                        heightBackup.Add(new HeightBackup{Index=i,Level=comp.m_levelDelta[i],Smooth=comp.m_smoothDelta[i]});
                        comp.m_modifiedHeight[i]=false;comp.m_levelDelta[i]=0;comp.m_smoothDelta[i]=0;mapChanged=true;}
                    // Paint cells run 0..w-1 with stride w, centred on the mask coordinates, using
                    // the same circle in vertex units.
                    for(int z=Mathf.Max(0,mz-r);z<=Mathf.Min(w-1,mz+r);z++)for(int x=Mathf.Max(0,mx-r);x<=Mathf.Min(w-1,mx+r);x++)
                    {int i=z*w+x;float dx=x-mx,dz=z-mz;if(!comp.m_modifiedPaint[i]||dx*dx+dz*dz>vr2)continue;
                        paintBackup.Add(new PaintBackup{Index=i,Color=comp.m_paintMask[i]});
                        comp.m_modifiedPaint[i]=false;comp.m_paintMask[i]=Color.clear;mapChanged=true;}
                    // Saving and poking only on change avoids rewriting maps the radius touched
                    // but that had no edits.
                    if(mapChanged){comp.Save(false);m.Poke(0,false);changed=true;}
                }
                catch
                {
                    // Saved values are written back and the map saved again if still owned, so a
                    // failure leaves this map as it was. The rethrow reaches TryReset, which
                    // latches `_faulted`.
                    foreach(var b in heightBackup){comp.m_modifiedHeight[b.Index]=true;comp.m_levelDelta[b.Index]=b.Level;comp.m_smoothDelta[b.Index]=b.Smooth;}
                    foreach(var b in paintBackup){comp.m_modifiedPaint[b.Index]=true;comp.m_paintMask[b.Index]=b.Color;}
                    if(mapChanged&&comp.IsOwner()){comp.Save(false);m.Poke(0,false);}
                    throw;
                }
            }
            // Grass is reset once over the whole circle, and only if some map changed.
            if(changed&&ClutterSystem.instance!=null)ClutterSystem.instance.ResetGrass(center,radius);
            return changed;
        }
    }
    [Brivovel.Core.OptionalHarmonyPatch]
    [HarmonyLib.HarmonyPatch(typeof(Player),"TryPlacePiece",new System.Type[]{typeof(Piece)})]
    internal static class NorlazoTerrainResetPlacementPatch
    {
        // Priority First runs this before other prefixes. Returning false skips the original
        // method for the reset piece only; every other piece goes through normally.
        [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.First)]
        private static bool Prefix(Player __instance,Piece __0,ref bool __result)
        {
            if(!NorlazoTerrainRestore.IsResetPiece(__0))return true;
            __result=NorlazoTerrainRestore.TryReset(__instance);return false;
        }
    }
}
