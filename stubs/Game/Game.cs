// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;
    public static float m_playerDamageRate = 1f;
    public static float m_enemyDamageRate = 1f;
    public static float m_localDamgeTakenRate = 1f;

    public int m_worldLevelEnemyBaseAC = 100;
    public string m_StartLocation = "StartTemple";

    private static bool s_paused;
    private readonly PlayerProfile m_playerProfile = new PlayerProfile();
    private bool m_sleeping;

    public void Awake()
    {
        instance = this;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    public void Update()
    {
        UpdateSleeping();
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Shutdown(bool save = true)
    {
    }

    public static bool IsPaused()
    {
        return s_paused;
    }

    public PlayerProfile GetPlayerProfile()
    {
        return m_playerProfile;
    }

    public void RemoveCustomSpawnPoint(Vector3 point)
    {
        if (m_playerProfile.HaveCustomSpawnPoint() && Vector3.Distance(m_playerProfile.GetCustomSpawnPoint(), point) < 1f)
        {
            m_playerProfile.ClearCustomSpawnPoint();
        }
    }

    /// <summary>
    /// Always 1, like the enemy scale, unlike the game, which scales damage by the number of
    /// players near pos.
    /// </summary>
    public float GetDifficultyDamageScalePlayer(Vector3 pos)
    {
        return 1f;
    }

    public float GetDifficultyDamageScaleEnemy(Vector3 pos)
    {
        return 1f;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SleepStart()
    {
        m_sleeping = true;
        foreach (Player player in Player.GetAllPlayers())
        {
            player.SetSleeping(true);
        }
    }

    /// <summary>
    /// Wakes every player on the first Update after SleepStart, where the game waits for the night
    /// to pass.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateSleeping()
    {
        if (!m_sleeping)
        {
            return;
        }
        m_sleeping = false;
        foreach (Player player in Player.GetAllPlayers())
        {
            player.SetSleeping(false);
        }
    }
}
