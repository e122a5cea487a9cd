/*
 * Applies four admin-debug protections to the local player, and only while god mode and console
 * cheats are both on. Tick runs at most every quarter second of unscaled time. Each run forces
 * fire tolerance on and hides the mist particle renderer, and it records the earlier values.
 * Restore and RestoreMist write those values back when the conditions lapse or Reset runs.
 * Edge-kill and mist-sickness protection keep no state of their own: a Harmony prefix and outside
 * callers ask Authorized or IgnoreMistSickness each time.
 */
using System;
using System.Reflection;
using BepInEx.Configuration;
using Brivovel.Core.Configuration;using HarmonyLib;
using UnityEngine;
using Brivovel.Core;

namespace Brivovel.Features.QualityOfLife
{
    internal static class NorlazoAdminProtection
    {
        /// <summary>
        /// _mistRenderer is the mist renderer this class disabled, and _mistOriginal is its enabled
        /// flag from before.
        /// </summary>
        internal static ConfigEntry<bool> GodModeLavaProtection;internal static ConfigEntry<bool> EdgeProtection;internal static ConfigEntry<bool> MistStatusProtection;internal static ConfigEntry<bool> HideMist;private static Renderer _mistRenderer;private static bool _mistOriginal;
        /// <summary>
        /// _owner is the player whose m_tolerateFire was forced, _original is that player's earlier
        /// value, and _applied is set while the force is in place.
        /// </summary>
        private static Player _owner;private static bool _original,_applied;
        /// <summary>
        /// Unscaled time before which Tick does nothing; Reset sets it to zero so the next tick
        /// reconciles at once.
        /// </summary>
        private static float _nextCheck;
        internal static void Initialize(Launch plugin)
        {
            // Removes the change handler from any previously bound lava entry before a new entry
            // replaces the reference.
            ResetConfig();
            GodModeLavaProtection=ConfigurationManagerIntegration.Bind(plugin.Config,"29 - Admin - Debug","God Mode Protects From Lava",true,"Protect the local authorized God Mode player from lava/fire.",20);
            GodModeLavaProtection.SettingChanged+=OnLavaChanged;
            EdgeProtection=ConfigurationManagerIntegration.Bind(plugin.Config,"29 - Admin - Debug","God Mode Edge Protection",true,"Prevent the vanilla edge-of-world kill only for the local player with devcommands and active god mode.",19);
            MistStatusProtection=ConfigurationManagerIntegration.Bind(plugin.Config,"29 - Admin - Debug","God Mode Mist Sickness Protection",true,"Prevent NORLAZO Mist Sickness while local devcommands and god mode are active.",18);
            HideMist=ConfigurationManagerIntegration.Bind(plugin.Config,"29 - Admin - Debug","God Mode Hide Mistlands Particle Fog",false,"Local visual option: hide the native ParticleMist renderer only while devcommands and god mode are active. Restore on exit.",17);
        }
        /// <summary>
        /// Hands ReconcileLocal to the coordinator rather than reconciling inside the event
        /// handler.
        /// </summary>
        private static void OnLavaChanged(object sender,EventArgs args){SynchronizedConfigRuntimeCoordinator.Request(ReconcileLocal);}
        private static void ReconcileLocal(){Reconcile(Player.m_localPlayer);}
        internal static void ResetConfig(){if(GodModeLavaProtection!=null)GodModeLavaProtection.SettingChanged-=OnLavaChanged;}
        internal static bool Authorized(Player player)
        {
            // Five conditions must all hold: a non-null player, the local player, god mode, a
            // console instance, and cheats enabled. Remote players never qualify.
            return player!=null&&player==Player.m_localPlayer&&player.InGodMode()&&Console.instance!=null&&Console.instance.IsCheatsEnabled();
        }
        internal static bool IgnoreMistSickness(Player player)
        {
            return MistStatusProtection!=null&&MistStatusProtection.Value&&Authorized(player);
        }
        internal static void Tick(Player player)
        {
            // Other players and calls made before the quarter-second deadline return at once.
            if(player==null||player!=Player.m_localPlayer||Time.unscaledTime<_nextCheck)return;
            // Example: a tick at 10.0 s sets the deadline to 10.25 s, whatever the frame rate or
            // time scale.
            _nextCheck=Time.unscaledTime+.25f;
            Reconcile(player);
            ReconcileMist(player);
        }
        internal static void Reconcile(Player player)
        {
            bool requested=GodModeLavaProtection!=null&&GodModeLavaProtection.Value&&Authorized(player);
            // Restores first when the player object changed or protection is no longer requested,
            // so a previous owner is not left with forced fire tolerance.
            if(_owner!=player||!requested)Restore();
            // _applied keeps the force from being reapplied, so _original is captured only once.
            if(!requested||_applied)return;
            // Example: m_tolerateFire is false and god mode is on, so _original becomes false and
            // the flag is set to true. When god mode ends, the next Reconcile writes false back.
            _owner=player;_original=player.m_tolerateFire;_applied=true;player.m_tolerateFire=true;
        }
        /// <summary>
        /// Writes the saved value back only while the flag is still true, so a value changed
        /// elsewhere in the meantime is kept. The owner and the applied marker are cleared either
        /// way.
        /// </summary>
        private static void Restore(){if(_applied&&_owner!=null&&_owner.m_tolerateFire)_owner.m_tolerateFire=_original;_owner=null;_applied=false;}
        private static void RestoreMist(){if(_mistRenderer!=null&&!_mistRenderer.enabled)_mistRenderer.enabled=_mistOriginal;_mistRenderer=null;}
        private static void ReconcileMist(Player player)
        {
            // A disabled option, missing config or unauthorized player restores the renderer and
            // stops here.
            if(HideMist==null||!HideMist.Value||!Authorized(player)){RestoreMist();return;}
            ParticleMist mist=ParticleMist.instance;
            if(mist==null||mist.m_ps==null){RestoreMist();return;}
            // The same particle-system object is already hidden, so nothing more is needed.
            if(_mistRenderer!=null&&_mistRenderer.gameObject==mist.m_ps.gameObject)return;
            // A different mist object restores the previously hidden renderer before the new one
            // is captured.
            RestoreMist();_mistRenderer=mist.m_ps.GetComponent<Renderer>();
            if(_mistRenderer!=null){_mistOriginal=_mistRenderer.enabled;_mistRenderer.enabled=false;}
        }
        internal static void Reset(){Restore();RestoreMist();_nextCheck=0f;}
    }
    [OptionalHarmonyPatch][HarmonyPatch]
    internal static class NorlazoAdminEdgeProtectionPatch
    {
        private static MethodBase TargetMethod()
        {
            MethodInfo method=AccessTools.Method(typeof(Player),"EdgeOfWorldKill");
            if(method==null)method=AccessTools.Method(typeof(Character),"EdgeOfWorldKill");
            // Takes the Player method first and falls back to Character. A static method or one
            // with a non-void return gives null instead of a patch target.
            return method!=null&&!method.IsStatic&&method.ReturnType==typeof(void)?method:null;
        }
        private static bool Prefix(Character __instance)
        {
            // Returning false skips the edge-of-world kill, which happens only when the option is
            // on and the instance is the authorized local player. Non-player characters become
            // null through the cast and always run the original.
            return NorlazoAdminProtection.EdgeProtection==null||!NorlazoAdminProtection.EdgeProtection.Value||!NorlazoAdminProtection.Authorized(__instance as Player);
        }
    }
}
