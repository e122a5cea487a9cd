/*
 * Extends the early ballista's allowed ammunition with native and generated bolts, all shown
 * through the turret's "FletcherBoltVisual" child. Ensure keeps a per-turret cache in a
 * ConditionalWeakTable and a generated-bolt list refreshed only when
 * FletcherPrefabService.CatalogGeneration changes, so repeat calls return at once unless the
 * catalog or the turret's list has changed. Reset drops both caches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Fletcher {
 internal static class FletcherTurretService {
  internal const string EarlyPieceId="piece_early_ballista_bal";
  private static readonly string[] NativeBolts={"BoltBone","BoltIron","BoltBlackmetal","BoltCarapace","BoltFlametal","BoltCharred","CharredBoneBolt","BoltBloodGold"};
  private static readonly List<ItemDrop> GeneratedBolts=new List<ItemDrop>();
  /// <summary>
  /// The weak table does not keep turrets alive. A generation of -1 forces the first refresh.
  /// </summary>
  private static ConditionalWeakTable<Turret,AmmoCacheState> CheckedTurrets=new ConditionalWeakTable<Turret,AmmoCacheState>(); private static int _cachedGeneration=-1;
  internal static void Reset(){GeneratedBolts.Clear();_cachedGeneration=-1;CheckedTurrets=new ConditionalWeakTable<Turret,AmmoCacheState>();}
  /// <summary>
  /// Only bolt definitions that pass Available are listed.
  /// </summary>
  private static void RefreshBoltCache(){ if(_cachedGeneration==FletcherPrefabService.CatalogGeneration) return; GeneratedBolts.Clear(); foreach(AmmoDefinition d in FletcherCatalog.Definitions) if(d.Family==AmmoFamily.Bolt && FletcherPrefabService.Available(d)){ GameObject prefab=FletcherPrefabService.Get(d); if(prefab!=null)GeneratedBolts.Add(prefab.GetComponent<ItemDrop>()); } _cachedGeneration=FletcherPrefabService.CatalogGeneration; }
  /// <summary>
  /// AddedNames records entries this service appended, so a rebuild removes them before adding
  /// fresh ones.
  /// </summary>
  private sealed class AmmoCacheState{internal List<Turret.AmmoType> List;internal int Count;internal int Generation;internal readonly HashSet<string> AddedNames=new HashSet<string>(StringComparer.Ordinal);}
  /// <summary>
  /// Accepts the exact ID or the ID followed by "(Clone)", for example
  /// "piece_early_ballista_bal(Clone)".
  /// </summary>
  private static bool IsEarly(Turret turret){if(turret==null)return false;string n=turret.gameObject.name;if(string.Equals(n,EarlyPieceId,StringComparison.Ordinal))return true;return n!=null&&n.Length==EarlyPieceId.Length+"(Clone)".Length&&n.StartsWith(EarlyPieceId,StringComparison.Ordinal)&&n.EndsWith("(Clone)",StringComparison.Ordinal);}
  private static bool IsNativeBolt(string name){foreach(string n in NativeBolts)if(n==name)return true;return false;}
  private static bool IsBolt(GameObject prefab){if(prefab==null)return false;if(IsNativeBolt(prefab.name))return true;AmmoDefinition d=FletcherCatalog.Find(prefab.name);return d!=null&&d.Family==AmmoFamily.Bolt;}
  /// <summary>
  /// Work is skipped when the generation, list identity and count all match. The rebuild keeps the
  /// turret's own bolt entries, dropping non-bolts, earlier additions and repeated names. Without
  /// the visual child only this filtered list is kept. Otherwise native bolts found in ObjectDB,
  /// then generated bolts, are appended with the shared visual.
  /// </summary>
  internal static void Ensure(Turret turret){FletcherTurretTargetService.Ensure(turret);if(turret==null||!IsEarly(turret)||turret.m_allowedAmmo==null)return;RefreshBoltCache();AmmoCacheState cache=CheckedTurrets.GetOrCreateValue(turret);if(cache.Generation==_cachedGeneration&&ReferenceEquals(cache.List,turret.m_allowedAmmo)&&cache.Count==turret.m_allowedAmmo.Count)return;List<Turret.AmmoType> rebuilt=new List<Turret.AmmoType>(turret.m_allowedAmmo.Count+GeneratedBolts.Count+8);HashSet<string> seen=new HashSet<string>(StringComparer.Ordinal);foreach(Turret.AmmoType ammo in turret.m_allowedAmmo){if(ammo.m_ammo==null)continue;GameObject ammoPrefab=ammo.m_ammo.gameObject;if(!IsBolt(ammoPrefab)||cache.AddedNames.Contains(ammoPrefab.name))continue;if(seen.Add(ammoPrefab.name))rebuilt.Add(ammo);}cache.AddedNames.Clear();Transform visual=turret.transform.Find("FletcherBoltVisual");GameObject visualGo=visual!=null?visual.gameObject:null;if(visualGo==null){ModLog.WarningOnce("fletcher-early-visual","[Fletcher] Early Ballista requires FletcherBoltVisual; Bolt integration disabled.");turret.m_allowedAmmo=rebuilt;cache.List=rebuilt;cache.Count=rebuilt.Count;cache.Generation=_cachedGeneration;return;}ObjectDB db=ObjectDB.instance;if(db!=null)foreach(string name in NativeBolts){GameObject prefab=db.GetItemPrefab(name);ItemDrop drop=prefab!=null?prefab.GetComponent<ItemDrop>():null;if(drop!=null&&seen.Add(drop.gameObject.name)){rebuilt.Add(new Turret.AmmoType{m_ammo=drop,m_visual=visualGo});cache.AddedNames.Add(drop.gameObject.name);} }foreach(ItemDrop bolt in GeneratedBolts)if(bolt!=null&&seen.Add(bolt.gameObject.name)){rebuilt.Add(new Turret.AmmoType{m_ammo=bolt,m_visual=visualGo});cache.AddedNames.Add(bolt.gameObject.name);}turret.m_allowedAmmo=rebuilt;cache.List=rebuilt;cache.Count=rebuilt.Count;cache.Generation=_cachedGeneration;}
 }
}
