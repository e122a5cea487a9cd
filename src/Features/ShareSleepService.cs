using System;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Features;

/// <summary>
/// Server-authoritative sleep vote. A player lying in bed asks the server for a vote; every
/// client answers through SleepVoteUiService, and a passed vote skips the world to morning. In a
/// solo session, or with voting off, vanilla sleeping is left alone.
/// </summary>
internal static class ShareSleepService
{
    private const string RpcRequest = "NORLAZO_ShareSleepRequest";
    private const string RpcPrompt = "NORLAZO_ShareSleepPrompt";
    private const string RpcVote = "NORLAZO_ShareSleepVote";
    private const string RpcResult = "NORLAZO_ShareSleepResult";
    /// <summary>
    /// A hit given or taken within this many seconds counts as local combat.
    /// </summary>
    private const float CombatWindow = 10f;
    /// <summary>
    /// The night shown in the prompt is taken as half of the day cycle.
    /// </summary>
    private const float NightFraction = 0.5f;

    private static ZRoutedRpc _registered;
    private static readonly Dictionary<long, bool> Ballots = new Dictionary<long, bool>();
    private static int _session;
    private static bool _voting;
    private static int _voters;
    private static float _votingEnds, _decisionAt, _cooldownUntil;
    private static int _passed, _rejected, _skips;
    private static bool _requested;
    private static bool _skipApproved;
    private static float _localCombatUntil;

    internal static bool IsSoloSession => ZNet.instance == null || Player.GetAllPlayers().Count <= 1;

    private static bool VotingInCharge => ShareSleepConfig.Voting && !IsSoloSession;

    internal static void Tick()
    {
        Register();
        SleepVoteUiService.Tick();
        Player local = Player.m_localPlayer;
        // One request per stay in bed; leaving the bed allows the next one.
        if (local == null || !local.InBed()) _requested = false;
        else if (!_requested && VotingInCharge && !LocalCombat())
        {
            _requested = true;
            Send(RpcRequest, new ZPackage());
        }
        if (_voting && ZNet.instance != null && ZNet.instance.IsServer())
        {
            float now = Time.realtimeSinceStartup;
            if (Ballots.Count >= _voters || now >= _decisionAt || now >= _votingEnds) Resolve();
        }
    }

    /// <summary>
    /// Vanilla sleep starts at once unless the vote is in charge; then only a passed vote lets it
    /// start, once.
    /// </summary>
    internal static bool ShouldMakePlayerSleep()
    {
        if (!VotingInCharge) return true;
        if (!_skipApproved) return false;
        _skipApproved = false;
        return true;
    }

    /// <summary>
    /// While the vote is in charge, vanilla's all-players-in-bed check does not run.
    /// </summary>
    internal static bool ProcessGameSleep(Game game) => !VotingInCharge;

    internal static void RetargetSkip(EnvMan env)
    {
        if (env != null) _skips++;
    }

    internal static void NoteCombatHit(Character target, HitData hit)
    {
        Player local = Player.m_localPlayer;
        if (local == null || target == null || hit == null) return;
        Character attacker = hit.GetAttacker();
        // Hits between players are no threat to a night's sleep.
        if ((target == local && attacker != null && !(attacker is Player)) || (attacker == local && !(target is Player)))
            _localCombatUntil = Time.time + CombatWindow;
    }

    internal static bool LocalCombat() => Player.m_localPlayer != null && Time.time < _localCombatUntil;

    internal static void SendVote(int session, bool answer)
    {
        ZPackage package = new ZPackage();
        package.Write(session);
        package.Write(answer);
        Send(RpcVote, package);
    }

    internal static string GetDiagnosticSummary()
    {
        return "voting=" + _voting + " session=" + _session + " ballots=" + Ballots.Count + "/" + _voters
            + " passed=" + _passed + " rejected=" + _rejected + " skips=" + _skips;
    }

    internal static void Reset()
    {
        _registered = null;
        Ballots.Clear();
        _session = 0;
        _voting = false;
        _voters = 0;
        _votingEnds = _decisionAt = _cooldownUntil = 0f;
        _passed = _rejected = _skips = 0;
        _requested = false;
        _skipApproved = false;
        _localCombatUntil = 0f;
        SleepVoteUiService.Reset();
    }

    private static void Register()
    {
        ZRoutedRpc rpc = ZRoutedRpc.instance;
        if (rpc == null || ReferenceEquals(_registered, rpc)) return;
        rpc.Register<ZPackage>(RpcRequest, (sender, package) => Safe(() => OnRequest()));
        rpc.Register<ZPackage>(RpcPrompt, (sender, package) => Safe(() => OnPrompt(package)));
        rpc.Register<ZPackage>(RpcVote, (sender, package) => Safe(() => OnVote(sender, package)));
        rpc.Register<ZPackage>(RpcResult, (sender, package) => Safe(() => OnResult(package)));
        _registered = rpc;
    }

    /// <summary>
    /// Requests and ballots go to the server; on the server itself they are handled at once.
    /// </summary>
    private static void Send(string rpc, ZPackage package)
    {
        if (ZNet.instance != null && ZNet.instance.IsServer())
        {
            package.SetPos(0);
            if (rpc == RpcRequest) OnRequest();
            else if (rpc == RpcVote) OnVote(0L, package);
            return;
        }
        if (ZRoutedRpc.instance != null) ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), rpc, package);
    }

    private static void Broadcast(string rpc, ZPackage package)
    {
        if (ZRoutedRpc.instance != null) ZRoutedRpc.instance.InvokeRoutedRPC(0L, rpc, package);
    }

    private static void Safe(Action handler)
    {
        try { handler(); }
        catch (Exception error) { ModLog.WarningOnce("norlazo-sharesleep-rpc", "ShareSleep: malformed vote message ignored: " + error.Message); }
    }

    private static void OnRequest()
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer() || !VotingInCharge || _voting) return;
        float now = Time.realtimeSinceStartup;
        if (now < _cooldownUntil) return;
        int votingSeconds = ShareSleepConfig.VotingDuration != null ? ShareSleepConfig.VotingDuration.Value : 30;
        int decisionSeconds = ShareSleepConfig.DecisionDuration != null ? ShareSleepConfig.DecisionDuration.Value : 15;
        _session++;
        _voting = true;
        Ballots.Clear();
        _voters = Mathf.Max(1, Player.GetAllPlayers().Count);
        _votingEnds = now + votingSeconds;
        _decisionAt = now + Mathf.Min(decisionSeconds, votingSeconds);
        // The cooldown counts from the start, so rejected or cancelled votes wait as well.
        _cooldownUntil = now + (ShareSleepConfig.Cooldown != null ? ShareSleepConfig.Cooldown.Value : 300);
        ZPackage prompt = new ZPackage();
        prompt.Write(_session);
        prompt.Write(Mathf.Min(decisionSeconds, votingSeconds));
        prompt.Write(Mathf.RoundToInt(EnvMan.instance != null ? EnvMan.instance.m_dayLengthSec * NightFraction : 0f));
        Broadcast(RpcPrompt, prompt);
    }

    private static void OnPrompt(ZPackage package)
    {
        int session = package.ReadInt();
        int seconds = package.ReadInt();
        int shift = package.ReadInt();
        _skipApproved = false;
        SleepVoteUiService.Present(session, seconds, shift);
    }

    private static void OnVote(long sender, ZPackage package)
    {
        int session = package.ReadInt();
        bool answer = package.ReadBool();
        if (!_voting || session != _session || ZNet.instance == null || !ZNet.instance.IsServer()) return;
        Ballots[sender] = answer;
    }

    /// <summary>
    /// Unanswered ballots count as Yes. Example: 4 voters, 1 Yes, 1 No, 2 silent gives 75%.
    /// </summary>
    private static void Resolve()
    {
        _voting = false;
        int no = 0;
        foreach (bool answer in Ballots.Values) if (!answer) no++;
        int required = ShareSleepConfig.RequiredYesPercent != null ? ShareSleepConfig.RequiredYesPercent.Value : 50;
        bool passed = (_voters - no) * 100 >= required * _voters;
        if (passed) { _passed++; if (EnvMan.instance != null) EnvMan.instance.SkipToMorning(); }
        else _rejected++;
        ZPackage result = new ZPackage();
        result.Write(_session);
        result.Write(passed);
        Broadcast(RpcResult, result);
    }

    private static void OnResult(ZPackage package)
    {
        package.ReadInt();
        bool passed = package.ReadBool();
        SleepVoteUiService.Hide();
        if (!passed) return;
        _skipApproved = true;
        SleepStateService.AwardWellSlept(Player.m_localPlayer);
    }
}
