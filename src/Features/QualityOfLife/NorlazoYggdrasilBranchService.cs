/*
 * Lets players build on the existing Yggdrasil sky branch, or hide it, without generating new
 * geometry. YggdrasilQolConfig binds a server-synced building option and a local hide option,
 * turns hiding off whenever building is on, and asks the coordinator to run ReconcileOptions when
 * either changes. On each ZNetScene.Awake the service resets, bumps a generation counter, and
 * starts a bounded coroutine that looks for the branch. Once the branch is found it gets a
 * non-convex mesh collider on the piece layer, and collision stays locked for the rest of that
 * world. Renderers are toggled only when no support collision exists. TeleportAdministrator lands
 * an admin on that collider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Equipment;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife
{
    internal static class YggdrasilQolConfig
    {
        internal static ConfigEntry<bool> EnableBranchBuilding;
        internal static ConfigEntry<bool> HideYggdrasil;
        internal static void Initialize(Launch plugin)
        {
            EnableBranchBuilding=ConfigurationManagerIntegration.Bind(plugin.Config,"27 - Quality of Life - Yggdrasil","Enable Yggdrasil Branch Building",true,"Server-authoritative; enabled by default. Add a collider on the existing sky branch using the 'piece' layer, without terrain generation. Do not disable during a session containing buildings on the branch; rejoin after changing this setting.",20);
            // Only the building option is server-synced; hiding the branch stays a local choice.
            ServerSyncBridge.AddConfigEntry(EnableBranchBuilding);
            HideYggdrasil=ConfigurationManagerIntegration.Bind(plugin.Config,"27 - Quality of Life - Yggdrasil","Hide Yggdrasil Visuals",false,"Hide the sky branch's renderers only. Only effective when branch building is disabled and no live support collider is retained.",19);
            // Unsubscribing before subscribing leaves exactly one handler per entry even if
            // Initialize runs again on the same entries.
            HideYggdrasil.SettingChanged-=OnOptionsChanged;EnableBranchBuilding.SettingChanged-=OnOptionsChanged;HideYggdrasil.SettingChanged+=OnOptionsChanged;EnableBranchBuilding.SettingChanged+=OnOptionsChanged;EnforceVisualPolicy();
        }
        internal static bool BuildingEnabled=>EnableBranchBuilding!=null&&EnableBranchBuilding.Value;
        private static void OnOptionsChanged(object sender,EventArgs args){EnforceVisualPolicy();SynchronizedConfigRuntimeCoordinator.Request(NorlazoYggdrasilBranchService.ReconcileOptions);}
        /// <summary>
        /// Writing false through Value raises SettingChanged again. The re-entrant call then finds
        /// hiding already off and changes nothing.
        /// </summary>
        internal static void EnforceVisualPolicy(){if(BuildingEnabled&&HideYggdrasil!=null&&HideYggdrasil.Value)HideYggdrasil.Value=false;}
        internal static void ResetConfig(){if(HideYggdrasil!=null)HideYggdrasil.SettingChanged-=OnOptionsChanged;if(EnableBranchBuilding!=null)EnableBranchBuilding.SettingChanged-=OnOptionsChanged;}
    }
    internal static class NorlazoYggdrasilBranchService
    {
        /// <summary>
        /// WasEnabled is captured when the branch is acquired and later restores each renderer's
        /// own state rather than turning all of them on.
        /// </summary>
        private struct RendererState{internal Renderer Renderer;internal bool WasEnabled;}
        private static readonly List<RendererState> Renderers=new List<RendererState>(8);
        /// <summary>
        /// _generation lets a running search coroutine see that the world was reset and stop.
        /// </summary>
        private static Transform _branch;private static MeshCollider _createdCollider;private static int _originalLayer;private static bool _layerChanged;private static bool _hidden;private static int _generation;
        /// <summary>
        /// Set once a collider and piece layer are in place. It stays set until Reset, so turning
        /// building off mid-session does not drop support from placed pieces.
        /// </summary>
        private static bool _sessionCollisionLocked;
        /// <summary>
        /// _searchPending keeps a second search from starting while one is running; _warnedMissing
        /// limits the missing-branch warning to one per world.
        /// </summary>
        private static bool _warnedMissing;private static bool _searchPending;
        internal static void Reset()
        {
            // The generation is bumped first so any running search stops at its next check.
            // Visuals are restored before the renderer list is cleared, since afterwards there
            // would be nothing to restore.
            _generation++;RestoreVisuals();_createdCollider=null;_branch=null;_layerChanged=false;_sessionCollisionLocked=false;_warnedMissing=false;_searchPending=false;Renderers.Clear();
        }
        internal static void BeginWorld(){Reset();ReconcileOptions();}
        internal static void ReconcileOptions(){
            YggdrasilQolConfig.EnforceVisualPolicy();
            // With the branch already held, it reconciles directly. Otherwise a search starts only
            // if none is pending, the plugin and scene exist, and at least one option is on.
            if(_branch!=null){ReconcileBuilding();UpdateVisuals();}else if(!_searchPending&&Launch.Instance!=null&&ZNetScene.instance!=null&&((YggdrasilQolConfig.EnableBranchBuilding!=null&&YggdrasilQolConfig.EnableBranchBuilding.Value)||(YggdrasilQolConfig.HideYggdrasil!=null&&YggdrasilQolConfig.HideYggdrasil.Value))){_searchPending=true;Launch.Instance.StartCoroutine(FindBranchBounded(_generation));}
        }
        /// <summary>
        /// Waits one frame, then makes up to 12 attempts 2 seconds apart, so the last one comes
        /// about 22 seconds in. It stops early if the generation changes or both options go off. A
        /// stale generation leaves _searchPending alone because Reset already cleared it. The
        /// warning needs the current generation and an option still on.
        /// </summary>
        private static IEnumerator FindBranchBounded(int generation){yield return null;for(int retry=0;retry<12&&generation==_generation;retry++){if(((YggdrasilQolConfig.EnableBranchBuilding==null||!YggdrasilQolConfig.EnableBranchBuilding.Value)&&(YggdrasilQolConfig.HideYggdrasil==null||!YggdrasilQolConfig.HideYggdrasil.Value))){_searchPending=false;yield break;}if(TryAcquire()){ReconcileBuilding();UpdateVisuals();_searchPending=false;yield break;}yield return new WaitForSeconds(2f);}if(generation==_generation)_searchPending=false;if(!_warnedMissing&&generation==_generation&&((YggdrasilQolConfig.EnableBranchBuilding!=null&&YggdrasilQolConfig.EnableBranchBuilding.Value)||(YggdrasilQolConfig.HideYggdrasil!=null&&YggdrasilQolConfig.HideYggdrasil.Value))){_warnedMissing=true;Brivovel.Core.Diagnostics.ModLog.WarningOnce("norlazo-yggdrasil-branch-not-found","Yggdrasil sky branch was not available in this scene; NORLAZO did not change world geometry.");}
        }
        private static bool TryAcquire(){
            if(_branch!=null)return true;
            // Both root names are tried, and the "branch" child is the transform that is changed.
            GameObject root=GameObject.Find("YggdrasilBranch")??GameObject.Find("YggdrassilBranch");Transform branch=root!=null?root.transform.Find("branch"):null;
            // A shared mesh is required because the collider is built from it.
            if(branch==null||branch.GetComponent<MeshFilter>()==null||branch.GetComponent<MeshFilter>().sharedMesh==null)return false;
            _branch=branch;
            _originalLayer=branch.gameObject.layer;
            // Passing true includes inactive child renderers, so hidden parts are restored later
            // too.
            Renderer[] values=branch.GetComponentsInChildren<Renderer>(true);for(int i=0;i<values.Length;i++)if(values[i]!=null)Renderers.Add(new RendererState{Renderer=values[i],WasEnabled=values[i].enabled});
            return true;
        }
        internal static void ReconcileBuilding(){
            if(_branch==null||YggdrasilQolConfig.EnableBranchBuilding==null)return;
            bool requested=YggdrasilQolConfig.EnableBranchBuilding.Value;
            if(!requested){
                // Disabling never removes the collider or resets the layer; a locked session only
                // logs a one-time warning.
                if(_sessionCollisionLocked)Brivovel.Core.Diagnostics.ModLog.WarningOnce("norlazo-yggdrasil-disable-rejoin","Yggdrasil building was disabled. Existing collider remains until world reload to protect placed buildings.");
            } else {
                // NameToLayer returns -1 when no layer has that name.
                int pieceLayer=LayerMask.NameToLayer("piece");
                if(pieceLayer<0){
                    Brivovel.Core.Diagnostics.ModLog.WarningOnce("norlazo-yggdrasil-layer-missing","Unable to enable Yggdrasil building: 'piece' physics layer is missing.");
                } else {
                    MeshFilter filter=_branch.GetComponent<MeshFilter>();if(filter==null||filter.sharedMesh==null)return;
                    MeshCollider collider=_branch.GetComponent<MeshCollider>();
                    // An existing MeshCollider is reused and not tracked in _createdCollider; only
                    // a collider added here is recorded.
                    if(collider==null){
                        _createdCollider=_branch.gameObject.AddComponent<MeshCollider>();
                        _createdCollider.convex=false;_createdCollider.sharedMesh=filter.sharedMesh;
                        // Adds these layers explicitly to the collider's contacts so characters,
                        // pieces, terrain and vehicles interact with the branch.
                        _createdCollider.includeLayers=LayerMask.GetMask("Default","character","piece","terrain","static_solid","Default_small","character_net","vehicle");
                    }
                    // The layer is switched once per world, and the layer it had right before the
                    // switch is recorded.
                    if(!_layerChanged&&_branch.gameObject.layer!=pieceLayer){_originalLayer=_branch.gameObject.layer;_branch.gameObject.layer=pieceLayer;_layerChanged=true;}
                    _sessionCollisionLocked=true;
                }
            }
        }
        internal static void UpdateVisuals(){
            if(_branch==null||YggdrasilQolConfig.HideYggdrasil==null)return;
            // Support counts as active after locking, or when the branch already sits on the piece
            // layer with a mesh collider.
            bool supportActive=_sessionCollisionLocked||(_branch.gameObject.layer==LayerMask.NameToLayer("piece")&&_branch.GetComponent<MeshCollider>()!=null);
            // Hiding needs building off, no active support, and the hide option on.
            bool hide=!YggdrasilQolConfig.BuildingEnabled&&!supportActive&&YggdrasilQolConfig.HideYggdrasil.Value;
            // Returns early when nothing changed. Hiding disables every renderer; showing brings
            // back the captured state only for renderers that are currently disabled.
            if(hide==_hidden)return;for(int i=0;i<Renderers.Count;i++){RendererState state=Renderers[i];if(state.Renderer==null)continue;if(hide)state.Renderer.enabled=false;else if(!state.Renderer.enabled)state.Renderer.enabled=state.WasEnabled;}_hidden=hide;
        }
        private static void RestoreVisuals(){if(!_hidden)return;for(int i=0;i<Renderers.Count;i++){RendererState state=Renderers[i];if(state.Renderer!=null&&!state.Renderer.enabled)state.Renderer.enabled=state.WasEnabled;}_hidden=false;}
        internal static string TeleportAdministrator(){
            // Checks local admin access first, then that a branch collider is live in this
            // session.
            if(Player.m_localPlayer==null||!ForgeAdminModeService.CanUseTestCommand())return"[NORLAZO] Local devcommands/admin access required.";
            if(_branch==null||!_sessionCollisionLocked||YggdrasilQolConfig.EnableBranchBuilding==null||!YggdrasilQolConfig.EnableBranchBuilding.Value)return"[NORLAZO] Enable Yggdrasil Branch Building and load the world first.";
            // Prefers the collider created here and otherwise uses one that was already on the
            // branch.
            Collider floor=_createdCollider!=null?_createdCollider:_branch.GetComponent<MeshCollider>();
            if(floor==null||!floor.enabled)return"[NORLAZO] Branch collider is unavailable; teleport cancelled.";
            // The ray starts at a fixed point 3300 units up and, with a 2000-unit range, tests the
            // collider from 3300 down to 1300.
            RaycastHit hit;Ray ray=new Ray(new Vector3(9947.041f,3300f,500.9553f),Vector3.down);
            if(!floor.Raycast(ray,out hit,2000f))return"[NORLAZO] Could not find a safe landing on Yggdrasil; teleport cancelled.";
            // Lands the player 3 units above the hit so they do not spawn inside the mesh.
            Vector3 destination=hit.point+Vector3.up*3f;
            if(!Player.m_localPlayer.TeleportTo(destination,Player.m_localPlayer.transform.rotation,true))return"[NORLAZO] Vanilla teleport rejected the destination.";
            return"[NORLAZO] Teleporting to the Yggdrasil branch.";
        }
    }
    /// <summary>
    /// Each scene awake starts a fresh branch session for the new world.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(ZNetScene),"Awake")]
    internal static class NorlazoYggdrasilBranchWorldPatch{private static void Postfix(){NorlazoYggdrasilBranchService.BeginWorld();}}
}
