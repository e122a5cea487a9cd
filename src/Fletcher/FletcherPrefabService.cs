/*
 * Builds one ammunition item prefab and one projectile prefab per catalog definition by cloning
 * the template for its family. Each template is first checked against the game's native
 * ammunition, and each generated ID is checked against existing and already-claimed network
 * hashes. The clone then gets its damage, name, icon and visual variants. Build fills the shared
 * Items, Projectiles and Claimed state from an ObjectDB, and RegisterScene later adds those
 * prefabs to a ZNetScene. CatalogGeneration is incremented whenever that state changes, so caches
 * such as the turret bolt list can tell when they are stale. Reset destroys everything built and
 * resets the dependent services so Build can run again.
 */
using Brivovel.Core.Assets;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Brivovel.Fletcher {
 internal static class FletcherPrefabService {
  /// <summary>
  /// Items is keyed by definition Id with ordinal comparison. MemberClone calls
  /// object.MemberwiseClone through reflection to make shallow copies of SharedData and Attack, so
  /// assignments to the copies leave the template's objects unchanged.
  /// </summary>
  private static readonly Dictionary<string,GameObject> Items=new Dictionary<string,GameObject>(StringComparer.Ordinal); private static readonly List<GameObject> Projectiles=new List<GameObject>(); private static readonly MethodInfo MemberClone=typeof(object).GetMethod("MemberwiseClone",BindingFlags.Instance|BindingFlags.NonPublic);
  /// <summary>
  /// Claimed maps the hashes of generated item and projectile IDs to those IDs, which catches two
  /// generated names that hash alike. ExistingHashes is refilled on every Build from ObjectDB items
  /// and scene prefabs.
  /// </summary>
  private static readonly Dictionary<int,string> Claimed=new Dictionary<int,string>(); private static readonly HashSet<int> ExistingHashes=new HashSet<int>();
  /// <summary>
  /// Incremented for each item built, for each named scene registration and on Reset; readers
  /// compare it with a value they saved earlier.
  /// </summary>
  internal static int CatalogGeneration{get;private set;}
  /// <summary>
  /// Returns null for a null definition or for one that Build has not produced.
  /// </summary>
  internal static GameObject Get(AmmoDefinition d){GameObject p;return d!=null&&Items.TryGetValue(d.Id,out p)?p:null;}
  /// <summary>
  /// Callers must pass a definition Build produced, because the result of Get is used without a
  /// null check. The stack is set to amount, and crafter ID and name are copied only when a source
  /// item is given.
  /// </summary>
  internal static ItemDrop.ItemData MakeOutput(AmmoDefinition d,int amount,ItemDrop.ItemData source){ItemDrop.ItemData item=Get(d).GetComponent<ItemDrop>().m_itemData.Clone();item.m_stack=amount;if(source!=null){item.m_crafterID=source.m_crafterID;item.m_crafterName=source.m_crafterName;}return item;}
  /// <summary>
  /// Resolves an item through its drop prefab's name, which Build points at the prefab cloned under
  /// d.Id.
  /// </summary>
  internal static AmmoDefinition Identify(ItemDrop.ItemData item){return item!=null&&item.m_dropPrefab!=null?FletcherCatalog.Find(item.m_dropPrefab.name):null;}
  /// <summary>
  /// Returns early until ObjectDB has "Wood" and the prefab container exists. Missing materials
  /// only produce warnings here; the per-definition check below decides whether a definition is
  /// skipped. Definitions already in Items are passed over, so repeated calls only add new ones.
  /// </summary>
  internal static void Build(ObjectDB db){if(db==null||db.GetItemPrefab("Wood")==null||Brivovel.Core.Launch.PrefabContainer==null)return;int skipped=0,failed=0;foreach(AmmoMaterial w in FletcherCatalog.Woods)MissingMaterial(db,w.Prefab);foreach(AmmoMaterial t in FletcherCatalog.Tips)if(t.Prefab!=null)MissingMaterial(db,t.Prefab);foreach(AmmoOffset o in FletcherCatalog.Offsets)if(o.Prefab!=null)MissingMaterial(db,o.Prefab);MissingMaterial(db,"Feathers");MissingMaterial(db,"LeatherScraps");ExistingHashes.Clear();foreach(GameObject obj in db.m_items)if(obj!=null)ExistingHashes.Add(BrivovelHashCompat.StableHash(obj.name));ZNetScene existingScene=ZNetScene.instance;if(existingScene!=null&&existingScene.m_prefabs!=null)foreach(GameObject prefab in existingScene.m_prefabs)if(prefab!=null)ExistingHashes.Add(BrivovelHashCompat.StableHash(prefab.name));foreach(AmmoDefinition d in FletcherCatalog.Definitions) {
   // Definitions lacking materials or assets count as skipped, not failed, and get no warning of
   // their own.
   if(Items.ContainsKey(d.Id))continue; if(!MaterialsExist(db,d)||!FletcherAssets.Has(d)){skipped++;continue;} GameObject item=null,proj=null;
   // Any exception for one definition increments failed, destroys partial clones, logs once per ID
   // and lets the loop go on.
   try {
    // A template name missing from the dictionary throws and fails the definition. The template's
    // ammo type and item type must equal those of ArrowWood for arrows or BoltBone for bolts. Both
    // visual hierarchies are checked before any clone exists.
    string fam=d.Family.ToString().ToLowerInvariant(); GameObject tpl=FletcherAssets.Templates[fam+"_item"], ptpl=FletcherAssets.Templates[fam+"_projectile"]; ItemDrop ti=tpl.GetComponent<ItemDrop>(); if(ti==null||ti.m_itemData==null||ptpl.GetComponent<Projectile>()==null||tpl.GetComponent<ZNetView>()==null||ptpl.GetComponent<ZNetView>()==null)throw new InvalidOperationException("Template requires ItemDrop/Projectile and ZNetView."); string native=d.Family==AmmoFamily.Arrow?"ArrowWood":"BoltBone"; GameObject np=db.GetItemPrefab(native); ItemDrop ni=np==null?null:np.GetComponent<ItemDrop>(); if(ni==null||ti.m_itemData.m_shared.m_ammoType!=ni.m_itemData.m_shared.m_ammoType||ti.m_itemData.m_shared.m_itemType!=ni.m_itemData.m_shared.m_itemType)throw new InvalidOperationException("Template ammunition contract differs from "+native); ValidateVisuals(tpl,d);ValidateVisuals(ptpl,d);
    if(db.GetItemPrefab(d.Id)!=null)throw new InvalidOperationException("Authored item ID collision: "+d.Id);
    // Both IDs are checked because the network identifies prefabs by name hash.
    ValidateHash(db,d.Id);ValidateHash(db,d.ProjectileId);
    // The item data, SharedData and Attack are copied separately so the projectile and damage
    // assignments touch only this item. Per-level damage is zeroed, quality is fixed at 1 and
    // status effects are removed. A null icon leaves a one-element array holding null.
    item=PrefabCloneService.Clone(tpl,d.Id,true,true);proj=PrefabCloneService.Clone(ptpl,d.ProjectileId,true,true);ItemDrop citem=item.GetComponent<ItemDrop>();citem.m_itemData=ti.m_itemData.Clone();citem.m_itemData.m_shared=(ItemDrop.ItemData.SharedData)MemberClone.Invoke(ti.m_itemData.m_shared,null);ItemDrop.ItemData.SharedData s=citem.m_itemData.m_shared;s.m_attack=(Attack)MemberClone.Invoke(s.m_attack,null);s.m_attack.m_attackProjectile=proj;s.m_attack.m_projectiles=1;s.m_damages=Damage(d);s.m_damagesPerLevel=default(HitData.DamageTypes);s.m_name=DisplayName(d);s.m_description="NORLAZO Fletcher: "+d.Family+" / "+d.Tip.Id+" / "+d.Offset.Id;s.m_maxStackSize=200;s.m_maxQuality=1;s.m_weight=.1f;s.m_attackStatusEffect=null;s.m_equipStatusEffect=null;s.m_setStatusEffect=null;Sprite icon=FletcherAssets.Icon(d);s.m_icons=icon!=null?new Sprite[]{icon}:new Sprite[1];
    // The drop prefab is pointed at the new item so that Identify can resolve stacks. The
    // bookkeeping follows all validation and configuration steps.
    citem.m_itemData.m_dropPrefab=item;citem.m_itemData.m_stack=1;ApplyVisuals(item,d);ApplyVisuals(proj,d);Items.Add(d.Id,item);Projectiles.Add(proj);CatalogGeneration++;Claimed.Add(BrivovelHashCompat.StableHash(d.Id),d.Id);Claimed.Add(BrivovelHashCompat.StableHash(d.ProjectileId),d.ProjectileId);AssetRegistry.Items.Add(item);AssetRegistry.Other.Add(proj);
   } catch(Exception e){failed++;if(item!=null)UnityEngine.Object.Destroy(item);if(proj!=null)UnityEngine.Object.Destroy(proj);ModLog.WarningOnce("fletcher-build:"+d.Id,"[Fletcher] "+d.Id+": "+e.Message);}
  }
  // Item drop prefabs are rebuilt once after the loop, not per item.
  AssetRegistry.RebuildAllItemDropPrefabs();ModLog.DiagnosticInfo("Fletcher","Items="+Items.Count+", projectiles="+Projectiles.Count+", unavailable materials/assets="+skipped+", failed="+failed);
 }
 private static void MissingMaterial(ObjectDB db,string id){if(db.GetItemPrefab(id)==null)ModLog.WarningOnce("fletcher-material:"+id,"[Fletcher] Canonical material prefab unavailable: "+id);}
 /// <summary>
 /// Wood is required only for Basic definitions. The family's binding material is always required,
 /// and a tip or offset only when it names a prefab.
 /// </summary>
 private static bool MaterialsExist(ObjectDB db,AmmoDefinition d){return(!d.Basic||db.GetItemPrefab(d.Wood.Prefab)!=null)&&db.GetItemPrefab(FletcherCatalog.Binding(d.Family))!=null&&(d.Tip.Prefab==null||db.GetItemPrefab(d.Tip.Prefab)!=null)&&(d.Offset.Prefab==null||db.GetItemPrefab(d.Offset.Prefab)!=null);}
 /// <summary>
 /// Checks the existing-name snapshot, this session's claims and the current scene's named prefabs,
 /// in that order.
 /// </summary>
 private static void ValidateHash(ObjectDB db,string id){int hash=BrivovelHashCompat.StableHash(id);if(ExistingHashes.Contains(hash))throw new InvalidOperationException("Existing prefab hash collision: "+id);if(Claimed.ContainsKey(hash))throw new InvalidOperationException("Generated hash collision: "+id);ZNetScene scene=ZNetScene.instance;GameObject p;if(scene!=null&&scene.m_namedPrefabs!=null&&scene.m_namedPrefabs.TryGetValue(hash,out p))throw new InvalidOperationException("ZNetScene hash collision: "+id);}
 private static void ApplyVisuals(GameObject root,AmmoDefinition d){Transform visual=VisualRoot(root);SetVariant(visual,"Body",d.VisualWood);SetVariant(visual,"Tip",d.Tip.Id);SetVariant(visual,"Offset",d.Offset.Id);}
 /// <summary>
 /// Falls back to the prefab root when there is no "FletcherVisual" child.
 /// </summary>
 private static Transform VisualRoot(GameObject prefab){Transform t=prefab.transform.Find("FletcherVisual");return t!=null?t:prefab.transform;}
 /// <summary>
 /// Throws when the group or the chosen variant is absent; every other child of the group is
 /// deactivated.
 /// </summary>
 private static void SetVariant(Transform visual,string group,string selected){Transform g=visual.Find(group);if(g==null)throw new InvalidOperationException("Missing variant group: "+group);Transform keep=FindVariant(g,selected);if(keep==null)throw new InvalidOperationException("Missing "+group+"/"+selected);for(int i=0;i<g.childCount;i++){Transform c=g.GetChild(i);c.gameObject.SetActive(c==keep);}}
 /// <summary>
 /// Matching ignores case. Under a group named "Offset", the ID "lightning" also matches a child
 /// named "Lighting". A second match throws, and a null parent or ID returns null.
 /// </summary>
 private static Transform FindVariant(Transform parent,string id){if(parent==null||id==null)return null;Transform match=null;for(int i=0;i<parent.childCount;i++){Transform c=parent.GetChild(i);if(string.Equals(c.name,id,StringComparison.OrdinalIgnoreCase)||string.Equals(parent.name,"Offset",StringComparison.Ordinal)&&string.Equals(id,"lightning",StringComparison.Ordinal)&&string.Equals(c.name,"Lighting",StringComparison.OrdinalIgnoreCase)){if(match!=null)throw new InvalidOperationException("Duplicate variant "+id+" under "+parent.name);match=c;}}return match;}
 /// <summary>
 /// A missing group gives FindVariant a null parent, which returns null and fails the check.
 /// </summary>
 private static void ValidateVisuals(GameObject root,AmmoDefinition d){Transform visual=VisualRoot(root);if(FindVariant(visual.Find("Body"),d.VisualWood)==null||FindVariant(visual.Find("Tip"),d.Tip.Id)==null||FindVariant(visual.Find("Offset"),d.Offset.Id)==null)throw new InvalidOperationException("Template hierarchy is incomplete for "+d.Id);}
 /// <summary>
 /// Basic definitions take their name from wood and family, for example "ash" gives "Ashwood
 /// Arrow". Others combine tip, offset and family: tip "iron" with a Fire offset gives "Iron Fire
 /// Bolt", and a Pierce offset is shown as "Needle".
 /// </summary>
 internal static string WoodName(string id){switch(id){case "core":return "Corewood";case "fine":return "Finewood";case "hard":return "Hardwood";case "ygg":return "Yggdrasil Wood";case "ash":return "Ashwood";case "timber":return "Timberwood";default:return "Wood";}}internal static string TipName(string id){return id=="darksteel"?"Darksteel":id=="blackmetal"?"Blackmetal":id=="bloodgold"?"Bloodgold":(string.IsNullOrEmpty(id)?"None":char.ToUpperInvariant(id[0])+id.Substring(1));}internal static string OffsetName(AmmoOffset o){return o==null||o.Type==OffsetDamage.None?"None":o.Type==OffsetDamage.Pierce?"Needle":o.Type.ToString();}internal static string DisplayName(AmmoDefinition d){if(d==null)return "";if(d.Basic)return WoodName(d.Wood.Id)+" "+d.Family;return TipName(d.Tip.Id)+(d.Offset.Type==OffsetDamage.None?"":" "+OffsetName(d.Offset))+" "+d.Family;}
 /// <summary>
 /// Pierce and fixed spirit are always set, and the converted amount goes to the offset's type.
 /// Spirit adds to the fixed value: FixedSpirit 5 with Converted 10 gives spirit 15. Types without
 /// a case, such as None and Pierce, add nothing.
 /// </summary>
 internal static HitData.DamageTypes Damage(AmmoDefinition d){HitData.DamageTypes dmg=default(HitData.DamageTypes);dmg.m_pierce=d.Pierce;dmg.m_spirit=d.FixedSpirit;switch(d.Offset.Type){case OffsetDamage.Blunt:dmg.m_blunt=d.Converted;break;case OffsetDamage.Slash:dmg.m_slash=d.Converted;break;case OffsetDamage.Fire:dmg.m_fire=d.Converted;break;case OffsetDamage.Frost:dmg.m_frost=d.Converted;break;case OffsetDamage.Lightning:dmg.m_lightning=d.Converted;break;case OffsetDamage.Poison:dmg.m_poison=d.Converted;break;case OffsetDamage.Spirit:dmg.m_spirit+=d.Converted;break;}return dmg;}
 /// <summary>
 /// Existing scene prefabs are indexed by name hash, keeping the first one when hashes repeat.
 /// Named registration also increments the generation and reconciles legacy recipes.
 /// </summary>
 internal static void RegisterScene(ZNetScene scene,bool named){if(scene==null)return;Dictionary<int,GameObject> indexed=new Dictionary<int,GameObject>();foreach(GameObject existing in scene.m_prefabs)if(existing!=null){int h=BrivovelHashCompat.StableHash(existing.name);if(!indexed.ContainsKey(h))indexed.Add(h,existing);}foreach(GameObject item in Items.Values)Register(scene,item,named,indexed);foreach(GameObject proj in Projectiles)Register(scene,proj,named,indexed);if(named){CatalogGeneration++;FletcherLegacyRecipes.Reconcile(ObjectDB.instance);} }
 /// <summary>
 /// A hash owned by a different prefab logs and skips. A new hash is appended to m_prefabs. When
 /// named is set, the named map is filled or checked for the same object.
 /// </summary>
 private static void Register(ZNetScene scene,GameObject p,bool named,Dictionary<int,GameObject> indexed){int hash=BrivovelHashCompat.StableHash(p.name);GameObject existing;if(indexed.TryGetValue(hash,out existing) && existing!=p){ModLog.WarningOnce("fletcher-scene:"+p.name,"[Fletcher] Network collision: "+p.name);return;}if(!indexed.ContainsKey(hash)){scene.m_prefabs.Add(p);indexed.Add(hash,p);}if(named && scene.m_namedPrefabs!=null){if(!scene.m_namedPrefabs.TryGetValue(hash,out existing))scene.m_namedPrefabs.Add(hash,p);else if(existing!=p)ModLog.WarningOnce("fletcher-scene:"+p.name,"[Fletcher] Registry identity mismatch: "+p.name);}}
 /// <summary>
 /// True only when ObjectDB and the scene's named map both resolve d.Id to this prefab, and the
 /// projectile ID resolves to the item's attack projectile.
 /// </summary>
 internal static bool Available(AmmoDefinition d){GameObject item=Get(d);ObjectDB db=ObjectDB.instance;ZNetScene s=ZNetScene.instance;GameObject ni,np;return item!=null&&db!=null&&db.GetItemPrefab(d.Id)==item&&s!=null&&s.m_namedPrefabs!=null&&s.m_namedPrefabs.TryGetValue(BrivovelHashCompat.StableHash(d.Id),out ni)&&ni==item&&s.m_namedPrefabs.TryGetValue(BrivovelHashCompat.StableHash(d.ProjectileId),out np)&&np==item.GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.m_attackProjectile;}
 /// <summary>
 /// The generation increment makes dependent caches rebuild. ExistingHashes is left as is because
 /// Build refills it.
 /// </summary>
 internal static void Reset(){foreach(GameObject item in Items.Values){AssetRegistry.Items.Remove(item);UnityEngine.Object.Destroy(item);}foreach(GameObject proj in Projectiles){AssetRegistry.Other.Remove(proj);UnityEngine.Object.Destroy(proj);}Items.Clear();Projectiles.Clear();Claimed.Clear();CatalogGeneration++;FletcherTurretService.Reset();FletcherTurretTargetService.Reset();FletcherAssets.Reset();}
 }
}
