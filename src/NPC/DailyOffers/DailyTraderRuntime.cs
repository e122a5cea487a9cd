/*
 * Enforces a per-world, per-day stock limit on daily trader offers through a server-side
 * reservation handshake. BeforeBuy holds back a client's purchase and sends a buy request.
 * HandleBuy reserves one unit and answers with a grant, after which the client runs the store's
 * own buy method under the _authorized flag and measures coins and items to judge the outcome. It
 * reports back so HandleComplete can release the reservation and, on success, decrement, persist
 * and broadcast stock, which clients cache in ClientStock. On a host each step is called directly
 * with sender 0, and server stock is reloaded from a per-world file whenever the day or world id
 * changes.
 */
using System; using System.Collections.Generic; using System.IO; using System.Linq; using System.Reflection; using BepInEx; using HarmonyLib; using UnityEngine; using Brivovel.Core.Diagnostics;
namespace Brivovel.NPC.DailyOffers {
 /// <summary>
 /// RPC names are registered together in Register; the snapshot cooldown limits how often one
 /// remote peer can ask for a stock list.
 /// </summary>
 static class DailyTraderRuntime { const string RpcBuy="NORLAZO_DailyTrader_Buy_207", RpcGrant="NORLAZO_DailyTrader_Grant_207", RpcStock="NORLAZO_DailyTrader_Stock_207", RpcAsk="NORLAZO_DailyTrader_Ask_207", RpcComplete="NORLAZO_DailyTrader_Complete_208"; const float SnapshotCooldownSeconds=2f;
 /// <summary>
 /// Sync guards the server tables in the handlers that lock it. ServerStock holds committed
 /// remaining counts keyed by Key(merchant, prefab); ClientStock is the client's cached copy from
 /// stock messages; LastStockRequest throttles per-trader asks from OpenTrader.
 /// </summary>
 static readonly object Sync=new object(); static readonly Dictionary<string,int> ServerStock=new Dictionary<string,int>(StringComparer.Ordinal),ClientStock=new Dictionary<string,int>(StringComparer.Ordinal); static readonly Dictionary<string,float> LastStockRequest=new Dictionary<string,float>(StringComparer.Ordinal);
 static readonly Dictionary<long,float> LastServerSnapshotRequest=new Dictionary<long,float>();
 /// <summary>
 /// A reservation holds one unit for one sender's token for up to 30 seconds. ServerTransactions
 /// records sender:token keys that already decremented stock, so the same token cannot decrement
 /// twice.
 /// </summary>
 static int _clientDay=-1; static string _clientWorld; const float ReservationLifetime=30f,BuyCooldownSeconds=0.25f; static readonly HashSet<string> ServerTransactions=new HashSet<string>(StringComparer.Ordinal); class Reservation { internal long Sender; internal string Trader,Item,World; internal int Day,Maximum; internal float Expires; }
 /// <summary>
 /// Reservations are keyed by TransactionKey; LastBuyRequest keeps each sender's last accepted buy
 /// time for the quarter-second cooldown.
 /// </summary>
 static readonly Dictionary<string,Reservation> PendingReservations=new Dictionary<string,Reservation>(StringComparer.Ordinal); static readonly Dictionary<long,float> LastBuyRequest=new Dictionary<long,float>();
 /// <summary>
 /// _loadedDay and _loadedWorld say which day ServerStock belongs to; _persistenceHealthy turns
 /// false after a failed load or save and then blocks new reservations. The _waiting fields
 /// describe the one purchase this client has in flight. _authorized is true only while the
 /// approved buy method runs, so BeforeBuy lets that call through.
 /// </summary>
 static ZRoutedRpc _registered; static int _loadedDay=-1; static string _loadedWorld; static bool _persistenceHealthy=true; static int _nextToken; static int _waitingToken, _waitingDay=-1, _completedDay=-1; static float _waitingSince; static StoreGui _waitingGui; static Trader.TradeItem _waitingOffer; static Trader _waitingTraderInstance; static Player _waitingPlayer; static string _waitingWorld, _waitingTrader, _waitingPrefab; static int _waitingPrice,_waitingStack; static bool _authorized;
 /// <summary>
 /// The last purchase this client finished, so a late or repeated grant for it can be answered with
 /// its real outcome.
 /// </summary>
 static int _completedToken; static string _completedWorld,_completedTrader,_completedPrefab; static bool _completedPurchased;
 /// <summary>
 /// Private StoreGui members read by reflection; if any of these or the buy and fill methods is
 /// missing, OpenTrader disables daily offers.
 /// </summary>
 static readonly FieldInfo TraderField=AccessTools.Field(typeof(StoreGui),"m_trader"), SelectedField=AccessTools.Field(typeof(StoreGui),"m_selectedItem");
 static readonly MethodInfo BuyMethod=AccessTools.Method(typeof(StoreGui),"BuySelectedItem"), FillMethod=AccessTools.Method(typeof(StoreGui),"FillList"), DayMethod=AccessTools.Method(typeof(EnvMan),"GetDay"), WorldMethod=AccessTools.Method(typeof(ZNet),"GetWorldUID");
 /// <summary>
 /// -1 means no day is known; callers treat a negative day as not ready.
 /// </summary>
 internal static int WorldDay(){ if(EnvMan.instance==null || DayMethod==null)return -1; try{ return Convert.ToInt32(DayMethod.Invoke(EnvMan.instance,null)); }catch{ return -1; } }
 internal static string WorldUid(){ if(ZNet.instance==null || WorldMethod==null)return null; try{ return Convert.ToString(WorldMethod.Invoke(ZNet.instance,null)); }catch{ return null; } }
 /// <summary>
 /// Registers once per ZRoutedRpc instance; a new instance registers again and drops the client's
 /// pending purchase and caches.
 /// </summary>
 internal static void Register(){ var z=ZRoutedRpc.instance; if(z==null||ReferenceEquals(_registered,z))return; z.Register<ZPackage>(RpcBuy,SafeBuy); z.Register<ZPackage>(RpcGrant,SafeGrant); z.Register<ZPackage>(RpcStock,SafeStock); z.Register<ZPackage>(RpcAsk,SafeAsk); z.Register<ZPackage>(RpcComplete,SafeComplete); _registered=z;
   ClearPending(); ClientStock.Clear(); LastStockRequest.Clear(); LastServerSnapshotRequest.Clear(); }
 static bool _loggedMalformedRpc;
 /// <summary>
 /// Only the first malformed RPC is logged until ResetSession clears the flag, so repeated bad
 /// packages log once.
 /// </summary>
 static void MalformedRpc(Exception error){ if(_loggedMalformedRpc)return; _loggedMalformedRpc=true; ModLog.Warning("DailyTrader rejected a malformed RPC: "+error.GetType().Name); }
 /// <summary>
 /// Buy, ask and complete requests must come from a connected remote peer; the host's own requests
 /// skip these wrappers and call the handlers with sender 0. Exceptions while reading a package are
 /// caught and logged once.
 /// </summary>
 static void SafeBuy(long sender,ZPackage message){ if(!Brivovel.Core.Networking.NetworkInteractionGuard.IsConnectedRemotePeer(sender)||message==null)return; try{HandleBuy(sender,message);}catch(Exception error){ MalformedRpc(error); } }
 /// <summary>
 /// Grant and stock replies come from the server over the network, so sender 0 is rejected here;
 /// the handlers then check that the sender is the server peer.
 /// </summary>
 static void SafeGrant(long sender,ZPackage message){ if(sender==0L)return; try{HandleGrant(sender,message);}catch(Exception error){ MalformedRpc(error); } }
 static void SafeStock(long sender,ZPackage message){ if(sender==0L)return; try{HandleStock(sender,message);}catch(Exception error){ MalformedRpc(error); } }
 static void SafeAsk(long sender,ZPackage message){ if(!Brivovel.Core.Networking.NetworkInteractionGuard.IsConnectedRemotePeer(sender)||message==null)return; try{HandleAsk(sender,message);}catch(Exception error){ MalformedRpc(error); } }
 static void SafeComplete(long sender,ZPackage message){ if(!Brivovel.Core.Networking.NetworkInteractionGuard.IsConnectedRemotePeer(sender)||message==null)return; try{HandleComplete(sender,message);}catch(Exception error){ MalformedRpc(error); } }
 /// <summary>
 /// Clears every server and client table and flag so the next session starts with no day loaded;
 /// _registered is nulled so Register runs again.
 /// </summary>
 internal static void ResetSession(){
  lock(Sync){
   _loggedMalformedRpc=false;
   ServerStock.Clear(); ClientStock.Clear(); ServerTransactions.Clear(); LastStockRequest.Clear(); LastServerSnapshotRequest.Clear(); LastBuyRequest.Clear(); PendingReservations.Clear();
   _registered=null; _loadedWorld=null; _loadedDay=-1; _persistenceHealthy=true; _clientWorld=null; _clientDay=-1; ClearPending();
   _completedToken=0; _completedDay=-1; _completedPrefab=null; _completedTrader=null; _completedWorld=null; _completedPurchased=false; _authorized=false;
  }
 }
 /// <summary>
 /// Without the reflected StoreGui members purchases could not be held back and checked, so daily
 /// offers are not attached at all. Sold-out offers are hidden from cached stock, except during an
 /// approved buy.
 /// </summary>
 internal static void OpenTrader(Trader trader){ if(TraderField==null||SelectedField==null||BuyMethod==null||FillMethod==null){ ModLog.WarningOnce("dailytrader-store-api","[DailyTrader] StoreGui API unavailable: daily offers disabled to prevent untracked purchases."); return;} Register(); var c=DailyTraderController.Attach(trader); if(c==null)return; c.Rebuild(); if(!_authorized)c.RemoveSoldOut();
   // Clients ask the server for this trader's stock at most once every ten seconds per trader, and
   // the throttle table is cleared past 128 entries. The answer comes back as one stock message
   // per planned offer.
   if(ZRoutedRpc.instance!=null && ZNet.instance!=null && !ZNet.instance.IsServer()){ EnsureClientDay(); string trader_id=c.TraderId; float then; if(LastStockRequest.TryGetValue(trader_id,out then) && Time.time-then<10f)return; if(LastStockRequest.Count>=128)LastStockRequest.Clear(); LastStockRequest[trader_id]=Time.time; var r=new ZPackage(); r.Write(c.TraderId); r.Write(WorldDay()); ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(),RpcAsk,r); }
 }
 /// <summary>
 /// On the server the result is committed stock only, ignoring open reservations, and 0 while the
 /// day cannot be loaded. On a client an uncached offer reports its full maximum until a stock
 /// message arrives.
 /// </summary>
 internal static int GetRemaining(string merchant,string item,int maximum){ string key=Key(merchant,item);
  if(ZNet.instance!=null && ZNet.instance.IsServer()) lock(Sync){ if(!EnsureDayLoaded())return 0; ExpireReservations(); return CommittedRemaining(merchant,item,maximum); }
   EnsureClientDay(); int left; return ClientStock.TryGetValue(key,out left)?left:maximum; }
 static void EnsureClientDay(){ EnsureClientDay(WorldDay(),WorldUid()); }
 /// <summary>
 /// A day or world change discards cached stock, the ask throttle and the record of the last
 /// completed purchase, since they belong to the previous day.
 /// </summary>
 static void EnsureClientDay(int day,string world){ if(day==_clientDay&&world==_clientWorld)return; _clientDay=day; _clientWorld=world; _completedToken=0; _completedPrefab=_completedTrader=_completedWorld=null; _completedDay=-1; _completedPurchased=false; ClientStock.Clear(); LastStockRequest.Clear(); }
 /// <summary>
 /// Returns true for anything that is not a daily offer owned by this trader's controller, and
 /// during the approved call from HandleGrant. Every daily offer otherwise returns false: a
 /// mismatched price, stack or prefab stops it outright, else a buy request is sent and the
 /// purchase happens later in HandleGrant.
 /// </summary>
 internal static bool BeforeBuy(StoreGui gui){ if(_authorized)return true; if(gui==null||TraderField==null||SelectedField==null||BuyMethod==null)return true; var merchant=TraderField.GetValue(gui) as Trader; var offer=SelectedField.GetValue(gui) as Trader.TradeItem; var c=DailyTraderController.Attach(merchant); TraderDailyOfferDefinition defn; if(c==null||!c.Owns(offer,out defn)) return true; if(offer.m_prefab==null||offer.m_price!=defn.CostPerUnit||offer.m_stack!=1||Utils.GetPrefabName(offer.m_prefab.gameObject)!=defn.ItemPrefabId) return false;
  // A repeated press within 25 seconds on the same store, trader, player, offer, day and world is
  // ignored while the first request waits; any other earlier request is cancelled, which tells the
  // server to release its reservation.
  if(_waitingToken!=0){ if(Time.realtimeSinceStartup-_waitingSince<25f && _waitingGui==gui && _waitingTraderInstance==merchant && _waitingPlayer==Player.m_localPlayer && ReferenceEquals(_waitingOffer,offer) && _waitingDay==WorldDay() && _waitingWorld==WorldUid()) return false; CancelPending(); }
  // Coins are summed over all stacks and inventory room is checked first, so no reservation is
  // taken for a purchase that cannot happen. Example: stacks of 40 and 25 give 65 coins, enough
  // for a price of 60.
  if(Player.m_localPlayer==null||Player.m_localPlayer.GetInventory()==null||offer.m_prefab==null||ZRoutedRpc.instance==null)return false; int coins=0; foreach(var inv in Player.m_localPlayer.GetInventory().GetAllItems())if(inv!=null&&inv.m_dropPrefab!=null&&Utils.GetPrefabName(inv.m_dropPrefab)=="Coins")coins+=inv.m_stack; if(coins<offer.m_price||!Player.m_localPlayer.GetInventory().CanAddItem(offer.m_prefab.gameObject,offer.m_stack))return false;
  // Tokens stay positive: at int.MaxValue the counter restarts so the next token is 1. The
  // snapshot of GUI, offer, price and stack lets HandleGrant tell whether the store still shows
  // the same purchase.
  int day=WorldDay(); string world=WorldUid(); if(day<0||string.IsNullOrEmpty(world))return false; Register(); if(_nextToken==int.MaxValue)_nextToken=0; int token=++_nextToken; _waitingToken=token; _waitingSince=Time.realtimeSinceStartup; _waitingGui=gui; _waitingOffer=offer; _waitingTraderInstance=merchant; _waitingPlayer=Player.m_localPlayer; _waitingDay=day; _waitingWorld=world; _waitingPrice=offer.m_price; _waitingStack=offer.m_stack; _waitingTrader=c.TraderId; _waitingPrefab=defn.ItemPrefabId;
  // Field order must match the reads in HandleBuy.
  var buy=new ZPackage(); buy.Write(token); buy.Write(_waitingTrader); buy.Write(_waitingPrefab); buy.Write(day); buy.Write(world);
  // On a host the package is rewound and handled in place as sender 0.
  if(ZNet.instance!=null && ZNet.instance.IsServer()){ buy.SetPos(0); HandleBuy(0L,buy); } else ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(),RpcBuy,buy); return false; }
 /// <summary>
 /// Tokens are counted per client, so the sender id is part of the key; host purchases use sender
 /// 0.
 /// </summary>
 static string TransactionKey(long sender,int token){ return sender.ToString()+":"+token.ToString(); }
 /// <summary>
 /// Drops reservations that timed out or belong to another day or world; keys are gathered first
 /// because the dictionary cannot change while enumerated.
 /// </summary>
 static void ExpireReservations(){ if(PendingReservations.Count==0)return; float now=Time.realtimeSinceStartup; List<string> expired=null; foreach(var kv in PendingReservations) if(kv.Value.Expires<=now || kv.Value.Day!=_loadedDay || kv.Value.World!=_loadedWorld){ if(expired==null)expired=new List<string>(); expired.Add(kv.Key); } if(expired!=null) foreach(var k in expired) PendingReservations.Remove(k); }
 /// <summary>
 /// Each open reservation for the offer holds one unit. Example: committed 3 with two reservations
 /// leaves 1; the result never drops below 0.
 /// </summary>
 static int AvailableIncludingReservations(string merchant,string prefab,int maximum){ int left=CommittedRemaining(merchant,prefab,maximum); foreach(var r in PendingReservations.Values) if(r.Trader==merchant&&r.Item==prefab) left--; return Mathf.Max(0,left); }
 /// <summary>
 /// Offers with no saved entry have their full maximum; saved values are clamped to 0..maximum.
 /// </summary>
 static int CommittedRemaining(string merchant,string prefab,int maximum){ int left; return ServerStock.TryGetValue(Key(merchant,prefab),out left)?Mathf.Clamp(left,0,maximum):maximum; }
 static bool KnownMerchant(string merchant){ return merchant=="Haldor"||merchant=="Hildir"||merchant=="BogWitch"; }
 /// <summary>
 /// Server side of a buy request; reads mirror the package built in BeforeBuy.
 /// </summary>
 static void HandleBuy(long sender,ZPackage req){ if(ZNet.instance==null||!ZNet.instance.IsServer()||req==null)return; int token=req.ReadInt();string merchant=req.ReadString(),item=req.ReadString();int day=req.ReadInt();string world=req.ReadString();
  // Requests with unknown merchants, oversized or empty strings, non-positive tokens or negative
  // days get no reply at all.
  if(!KnownMerchant(merchant)||string.IsNullOrEmpty(item)||item.Length>128||world.Length>128||token<=0||day<0||string.IsNullOrEmpty(world)) return; bool ok=false; int committed=-1;
  lock(Sync){
   // If the day cannot be loaded the request is dropped without a reply.
   if(!EnsureDayLoaded())return; ExpireReservations();
   // A resend for a key that already holds a matching reservation is granted again without a new
   // hold, with committed left at -1. A new reservation needs no accepted request from this sender
   // in the last 0.25 seconds, healthy persistence, the loaded day and world, an unused key, an
   // offer in today's plan, a free unit after reservations, and no other open reservation for this
   // sender.
   if(LastBuyRequest.Count>512)LastBuyRequest.Clear(); string key=TransactionKey(sender,token); float now=Time.realtimeSinceStartup; Reservation existing; if(PendingReservations.TryGetValue(key,out existing)&&existing.Trader==merchant&&existing.Item==item&&existing.World==world&&existing.Day==day) ok=true; else { float then; bool recent=LastBuyRequest.TryGetValue(sender,out then)&&now-then<BuyCooldownSeconds; if(!recent)LastBuyRequest[sender]=now; TraderDailyOfferDefinition defn; if(!recent&&_persistenceHealthy&&_loadedWorld==world&&_loadedDay==day&&token>0&&!ServerTransactions.Contains(key)&&!PendingReservations.ContainsKey(key)&&IsValidSelectedOffer(merchant,item,out defn)){ int available=AvailableIncludingReservations(merchant,item,defn.Amount); bool senderBusy=false; foreach(var r in PendingReservations.Values) if(r.Sender==sender){senderBusy=true;break;} if(!senderBusy&&available>0){ PendingReservations.Add(key,new Reservation{Sender=sender,Trader=merchant,Item=item,Day=day,World=world,Maximum=defn.Amount,Expires=now+ReservationLifetime});
     // The grant carries committed stock before this purchase, not counting reservations.
     committed=CommittedRemaining(merchant,item,defn.Amount); ok=true; } } }
  }
  // Grant layout: token, ok, merchant, item, committed remaining, loaded day, loaded world; a
  // refused request still gets one with ok false.
  var grant=new ZPackage(); grant.Write(token);grant.Write(ok);grant.Write(merchant);grant.Write(item);grant.Write(committed);grant.Write(_loadedDay);grant.Write(_loadedWorld??string.Empty);
  // The reply goes to the requesting peer, or straight to HandleGrant for the host's own request.
  if(sender==0L&&ZNet.instance.IsServer()){ grant.SetPos(0); HandleGrant(0L,grant); } else ZRoutedRpc.instance.InvokeRoutedRPC(sender,RpcGrant,grant); }
 static void ReplyCompletion(int token,string merchant,string prefab,bool purchased){ ReplyCompletion(token,merchant,prefab,purchased,WorldDay(),WorldUid()); }
 /// <summary>
 /// Completion layout: token, merchant, prefab, day, world, purchased.
 /// </summary>
 static void ReplyCompletion(int token,string merchant,string prefab,bool purchased,int day,string world){ if(ZRoutedRpc.instance==null)return; var reply=new ZPackage(); reply.Write(token);reply.Write(merchant);reply.Write(prefab);reply.Write(day);reply.Write(world??string.Empty);reply.Write(purchased);
  if(ZNet.instance!=null&&ZNet.instance.IsServer()){ reply.SetPos(0); HandleComplete(0L,reply); } else ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(),RpcComplete,reply); }
 /// <summary>
 /// Server side of a completion. Any matching report releases the sender's reservation; only a
 /// purchased report with stock left decrements. Example: committed 2 becomes 1, is saved, and 1 is
 /// broadcast.
 /// </summary>
 static void HandleComplete(long sender,ZPackage msg){ if(ZNet.instance==null||!ZNet.instance.IsServer()||msg==null)return; int token=msg.ReadInt();string merchant=msg.ReadString(),prefab=msg.ReadString();int day=msg.ReadInt();string world=msg.ReadString();bool purchased=msg.ReadBool();
  if(merchant.Length>32||prefab.Length>128||world.Length>128)return;
  int committed=-1;
  // The reservation must match merchant, prefab, day and world, and the loaded day. A failed save
  // keeps the decrement in memory but marks persistence unhealthy, which stops later reservations.
  lock(Sync){ if(!EnsureDayLoaded())return; ExpireReservations(); string key=TransactionKey(sender,token); Reservation reservation; if(!PendingReservations.TryGetValue(key,out reservation)) return; if(reservation.Trader!=merchant||reservation.Item!=prefab||reservation.Day!=day||reservation.World!=world||day!=_loadedDay||world!=_loadedWorld) return; PendingReservations.Remove(key); if(!purchased)return; if(ServerTransactions.Contains(key)) return; string id=Key(merchant,prefab); committed=CommittedRemaining(merchant,prefab,reservation.Maximum); if(committed<=0)return; ServerStock[id]=--committed; ServerTransactions.Add(key); if(!Save()){ _persistenceHealthy=false; }
  }
  // Broadcast runs outside the lock and only when a unit was actually taken.
  if(committed>=0) BroadcastStock(merchant,prefab,committed); }
 /// <summary>
 /// Sender 0 is accepted only on the host, where handlers are called directly; otherwise the sender
 /// must be the server peer.
 /// </summary>
 static bool IsTrustedReply(long sender){ if(ZNet.instance==null||ZRoutedRpc.instance==null)return false; return sender==0L ? ZNet.instance.IsServer() : sender==ZRoutedRpc.instance.GetServerPeerID(); }
 /// <summary>
 /// Client side of a grant; ignored while an approved buy is running and for any day or world other
 /// than the current one.
 /// </summary>
 static void HandleGrant(long sender,ZPackage reply){ if(reply==null||_authorized||!IsTrustedReply(sender))return; int token=reply.ReadInt();bool ok=reply.ReadBool();string trader=reply.ReadString(),item=reply.ReadString();int remaining=reply.ReadInt();int day=reply.ReadInt();string world=reply.ReadString();
  // Length caps and a remaining below -1 reject the package.
  if(token<=0||trader.Length>32||item.Length>128||world.Length>128||remaining<-1||day!=WorldDay()||world!=WorldUid())return; EnsureClientDay(day,world);
  // A grant that does not match the waiting purchase, such as one after a cancel or for an older
  // token, is not acted on. If it reserved a unit, a completion is still sent so the server
  // releases it, reporting purchased only when it matches the last completed purchase and that one
  // succeeded.
  if(_waitingToken!=token||_waitingTrader!=trader||_waitingPrefab!=item||_waitingDay!=day||_waitingWorld!=world){ if(ok){ bool wasComplete=token==_completedToken&&day==_completedDay&&world==_completedWorld&&trader==_completedTrader&&item==_completedPrefab; ReplyCompletion(token,trader,item,wasComplete&&_completedPurchased); } return;}
  // remaining is -1 when nothing was reserved, so only real counts reach the cache.
  if(remaining>=0)ClientStock[Key(trader,item)]=remaining;
  var gui=_waitingGui; var offer=_waitingOffer;
  var player=_waitingPlayer; int expectedPrice=_waitingPrice,expectedStack=_waitingStack;
  // The purchase runs only if the same store is still open on the same trader and selected offer,
  // with unchanged price, stack and prefab, for the same living, non-teleporting local player,
  // within 25 seconds of the request.
  bool valid=gui!=null&&gui==StoreGui.instance&&player!=null&&player==Player.m_localPlayer&&!player.IsDead()&&!player.IsTeleporting()&&_waitingTraderInstance!=null&&TraderField!=null&&ReferenceEquals(TraderField.GetValue(gui),_waitingTraderInstance)&&SelectedField!=null&&ReferenceEquals(SelectedField.GetValue(gui),offer)&&offer!=null&&offer.m_prefab!=null&&offer.m_price==expectedPrice&&offer.m_stack==expectedStack&&Utils.GetPrefabName(offer.m_prefab.gameObject)==item&&Time.realtimeSinceStartup-_waitingSince<25f;
  // Waiting state is cleared before buying so a second grant for this token takes the mismatch
  // path. A refused grant needs no reply; a granted but invalid one reports not purchased.
  ClearPending(); if(!ok||!valid||BuyMethod==null){ if(ok)ReplyCompletion(token,trader,item,false); return; }
  // The outcome is judged from inventory counts before and after the call, not from the invoked
  // method.
  int beforeCoins=CountInventoryPrefab("Coins"); int beforeItem=CountInventoryPrefab(item);
  // _authorized lets BeforeBuy pass this call through and is reset in finally even if the method
  // throws.
  try{ _authorized=true; BuyMethod.Invoke(gui,null); }catch(Exception e){ ModLog.Warning("DailyTrader approved purchase failed: "+e.Message); } finally{ _authorized=false; }
  // Purchased means at least the price in coins left and at least the stack arrived. Example:
  // coins 100 to 40 at price 60 plus one more item counts; unchanged coins do not.
  bool purchased=player==Player.m_localPlayer&&beforeCoins-CountInventoryPrefab("Coins")>=expectedPrice&&CountInventoryPrefab(item)-beforeItem>=expectedStack;
  // Recorded so a repeated grant for this token reports the same outcome.
  _completedToken=token;_completedDay=day;_completedWorld=world;_completedTrader=trader;_completedPrefab=item;_completedPurchased=purchased;
  ReplyCompletion(token,trader,item,purchased,day,world);
  Refresh(gui); }
 /// <summary>
 /// Client side of a stock message, accepted only from the server and for the current day and
 /// world.
 /// </summary>
 static void HandleStock(long sender,ZPackage msg){ if(msg==null||!IsTrustedReply(sender))return; int day=msg.ReadInt();string world=msg.ReadString(),merchant=msg.ReadString(),item=msg.ReadString();int left=msg.ReadInt();
  if(WorldDay()!=day||WorldUid()!=world||(merchant!="Haldor"&&merchant!="Hildir"&&merchant!="BogWitch")||string.IsNullOrEmpty(item)||item.Length>128||left<0)return;
  // A new day or world clears the old cache before this count is stored.
  EnsureClientDay(day,world);ClientStock[Key(merchant,item)]=left;
  var gui=StoreGui.instance;if(gui==null||TraderField==null)return;var current=TraderField.GetValue(gui) as Trader;var controller=DailyTraderController.Attach(current);
  // The open store is updated only when it shows the merchant the message is about.
  if(controller!=null&&controller.TraderId==merchant){controller.RemoveSoldOut();Refresh(gui);} }
 /// <summary>
 /// Server side of a stock ask; answers with committed counts for each offer in the day's plan.
 /// </summary>
 static void HandleAsk(long sender,ZPackage req){ if(req==null||ZNet.instance==null||!ZNet.instance.IsServer()||ZRoutedRpc.instance==null)return; string merchant=req.ReadString(); int day=req.ReadInt(); if(merchant.Length>32||merchant!="Haldor"&&merchant!="Hildir"&&merchant!="BogWitch")return;
  // Asks for a day other than the loaded one are ignored. Remote peers get one answer per two
  // seconds; the host is not throttled and its messages are handled in place. The plan is built
  // from the same inputs IsValidSelectedOffer uses.
  lock(Sync){ if(!EnsureDayLoaded()) return; ExpireReservations(); if(day!=_loadedDay||string.IsNullOrEmpty(_loadedWorld))return; float now=Time.realtimeSinceStartup; float then; if(sender!=0L&&LastServerSnapshotRequest.TryGetValue(sender,out then)&&now-then<SnapshotCooldownSeconds)return; if(LastServerSnapshotRequest.Count>512)LastServerSnapshotRequest.Clear(); if(sender!=0L)LastServerSnapshotRequest[sender]=now; var definitions=TraderDailyOfferPlanner.Select(_loadedWorld,_loadedDay,merchant,ResolvableOffers(merchant),key=>ZoneSystem.instance!=null&&ZoneSystem.instance.GetGlobalKey(key)); foreach(var d in definitions){ int left=CommittedRemaining(merchant,d.ItemPrefabId,d.Amount); var msg=MakeStockMessage(merchant,d.ItemPrefabId,left); if(sender==0L)HandleStock(0L,msg);else ZRoutedRpc.instance.InvokeRoutedRPC(sender,RpcStock,msg);} }
 }
 /// <summary>
 /// Target 0 sends the update to every peer.
 /// </summary>
 static void BroadcastStock(string merchant,string prefab,int remaining){ var msg=MakeStockMessage(merchant,prefab,remaining); if(ZRoutedRpc.instance!=null)ZRoutedRpc.instance.InvokeRoutedRPC(0L,RpcStock,msg); }
 /// <summary>
 /// Stamped with the server's loaded day and world, which HandleStock compares with its own.
 /// </summary>
 static ZPackage MakeStockMessage(string merchant,string prefab,int left){ var msg=new ZPackage();msg.Write(_loadedDay);msg.Write(_loadedWorld??string.Empty);msg.Write(merchant);msg.Write(prefab);msg.Write(left);return msg; }
 /// <summary>
 /// Keeps catalog offers whose prefab exists in ObjectDB with an ItemDrop; empty while ObjectDB is
 /// not ready.
 /// </summary>
 internal static List<TraderDailyOfferDefinition> ResolvableOffers(string merchant){ var result=new List<TraderDailyOfferDefinition>();var db=ObjectDB.instance;if(db==null)return result;foreach(var defn in TraderDailyOfferCatalog.ForTrader(merchant)){ if(defn==null)continue; var prefab=db.GetItemPrefab(defn.ItemPrefabId); if(prefab!=null&&prefab.GetComponent<ItemDrop>()!=null)result.Add(defn); } return result; }
 /// <summary>
 /// An offer is buyable only if today's plan for this merchant contains it and its prefab still
 /// resolves to an item.
 /// </summary>
 static bool IsValidSelectedOffer(string merchant,string prefab,out TraderDailyOfferDefinition found){found=null;if(string.IsNullOrEmpty(merchant)||string.IsNullOrEmpty(prefab)||_loadedDay<0)return false;var plan=TraderDailyOfferPlanner.Select(_loadedWorld,_loadedDay,merchant,ResolvableOffers(merchant),key=>ZoneSystem.instance!=null&&ZoneSystem.instance.GetGlobalKey(key));foreach(var candidate in plan){if(candidate.ItemPrefabId==prefab){var item=ObjectDB.instance!=null?ObjectDB.instance.GetItemPrefab(prefab):null;if(item==null||item.GetComponent<ItemDrop>()==null)return false;found=candidate;return true;}}return false;}
 static string Key(string m,string p){ return m+"|"+p; }
 /// <summary>
 /// Reloads server state when the day or world id changes, discarding old reservations,
 /// transactions and throttles, and returns false only when either is unknown. File layout: world
 /// id, day, then key-tab-count lines. The backup is read when the main file is missing; another
 /// saved day means fresh stock. A bad header or entry, a duplicate key or over 4096 lines leaves
 /// stock empty and blocks purchases until the next day change or reset.
 /// </summary>
 static bool EnsureDayLoaded(){ int day=WorldDay(); string world=WorldUid(); if(day<0||string.IsNullOrEmpty(world))return false; if(day==_loadedDay&&world==_loadedWorld)return true; ServerStock.Clear(); ServerTransactions.Clear(); PendingReservations.Clear(); LastBuyRequest.Clear(); LastServerSnapshotRequest.Clear(); _loadedWorld=world;_loadedDay=day;_persistenceHealthy=true; try{ string path=SavePath(); if(!File.Exists(path)){ string backup=path+".bak"; if(!File.Exists(backup))return true; path=backup; } var lines=File.ReadAllLines(path); if(lines.Length<2||lines[0]!=world||!int.TryParse(lines[1],out int savedDay))throw new InvalidDataException("Invalid stock file header"); if(savedDay!=day)return true; if(lines.Length>4096)throw new InvalidDataException("Stock file contains too many records"); var parsed=new Dictionary<string,int>(StringComparer.Ordinal); for(int i=2;i<lines.Length;i++){var p=lines[i].Split('\t');if(p.Length!=2||p[0].Length==0||p[0].Length>256||!int.TryParse(p[1],out int amount)||amount<0||parsed.ContainsKey(p[0]))throw new InvalidDataException("Invalid stock entry at line "+(i+1));parsed.Add(p[0],amount);} foreach(var kv in parsed)ServerStock.Add(kv.Key,kv.Value);}catch(Exception e){ServerStock.Clear();_persistenceHealthy=false;ModLog.Warning("DailyTrader stock restore failed; purchases disabled for this session: "+e.Message);}return true; }
 /// <summary>
 /// One file per world id under the BepInEx config path; the directory is created on each call.
 /// </summary>
 static string SavePath(){ string dir=Path.Combine(Paths.ConfigPath,"RalneZo","DailyTraders");Directory.CreateDirectory(dir);return Path.Combine(dir,_loadedWorld+".txt"); }
 /// <summary>
 /// Writes a temporary file, then swaps it in with File.Replace keeping the previous file as the
 /// backup, or moves it into place the first time. On failure the old file stays and false is
 /// returned; the temporary file is deleted either way.
 /// </summary>
 static bool Save(){ string temp=null; try{ string path=SavePath(); temp=path+".tmp"; string backup=path+".bak"; var lines=new List<string>{_loadedWorld,_loadedDay.ToString()}; foreach(var kv in ServerStock)lines.Add(kv.Key+"\t"+kv.Value); File.WriteAllLines(temp,lines.ToArray()); if(File.Exists(path))File.Replace(temp,path,backup);else File.Move(temp,path); return true; }catch(Exception e){ModLog.Warning("DailyTrader stock save failed (previous snapshot retained): "+e.Message);return false;}finally{try{ if(temp!=null&&File.Exists(temp))File.Delete(temp); }catch{}}} 
 /// <summary>
 /// Sums the stack sizes of local-player items whose drop prefab has this name; 0 without a player
 /// or inventory.
 /// </summary>
 static int CountInventoryPrefab(string prefab){ if(Player.m_localPlayer==null||Player.m_localPlayer.GetInventory()==null)return 0;int count=0;foreach(var inv in Player.m_localPlayer.GetInventory().GetAllItems())if(inv!=null&&inv.m_dropPrefab!=null&&Utils.GetPrefabName(inv.m_dropPrefab)==prefab)count+=inv.m_stack;return count; }
 /// <summary>
 /// Closing the store cancels the waiting purchase so its reservation is released, except while the
 /// approved buy runs.
 /// </summary>
 internal static void OnStoreHidden(StoreGui gui){ if(_waitingGui==gui&&!_authorized)CancelPending(); }
 /// <summary>
 /// State is copied before clearing, then a not-purchased completion is sent; send errors are
 /// logged once and not rethrown.
 /// </summary>
 static void CancelPending(){ int token=_waitingToken; string trader=_waitingTrader,prefab=_waitingPrefab,world=_waitingWorld;int day=_waitingDay;ClearPending(); if(token!=0&&trader!=null&&prefab!=null){ try{ReplyCompletion(token,trader,prefab,false,day,world);}catch(Exception e){ModLog.WarningOnce("norlazo-dailytrader-cancel","DailyTrader cancellation could not be sent: "+e.Message);}} }
 static void ClearPending(){ _waitingToken=0;_waitingSince=0f;_waitingGui=null;_waitingOffer=null;_waitingTraderInstance=null;_waitingPlayer=null;_waitingDay=-1;_waitingWorld=null;_waitingPrice=_waitingStack=0;_waitingTrader=null;_waitingPrefab=null; }
 /// <summary>
 /// Rebuilds the store list; errors from the reflected call are ignored.
 /// </summary>
 static void Refresh(StoreGui gui){ if(gui==null||FillMethod==null)return; try{FillMethod.Invoke(gui,null);}catch{} }
} }
