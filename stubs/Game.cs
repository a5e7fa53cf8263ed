// Stand-in for the game's own classes that the plug-in patches or calls. The host (the example or a
// test) plays the game's part: it sets their state and makes the game's calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class GameManager
{
    /// <summary>
    /// Set by the host.
    /// </summary>
    public static bool multiplayer;

    public static bool Multiplayer() => multiplayer;
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    /// <summary>
    /// The last stimulus received, where the host can read it.
    /// </summary>
    public (Vector3 position, float radius)? lastStimulus;

    // Never inlined, so that every caller reaches the method that Harmony patched.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetInvestigate(Vector3 position, float radius, bool flag) => lastStimulus = (position, radius);
}

public class EnemyParent : MonoBehaviour
{
    public float DespawnedTimer;
    /// <summary>
    /// Set by the host: the enemy's normal wait, which Despawn starts.
    /// </summary>
    public float respawnWait;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Despawn() => DespawnedTimer = respawnWait;
}

public class LevelPoint : MonoBehaviour
{
}

public static class SemiFunc
{
    /// <summary>
    /// The level points the host placed.
    /// </summary>
    public static readonly List<LevelPoint> levelPoints = new List<LevelPoint>();

    public static List<LevelPoint> LevelPointsGetAll() => levelPoints;
}

public class PlayerAvatar : MonoBehaviour
{
    private bool isLocal;
    public bool isCrouching;
    /// <summary>
    /// Written by each run of EnemyVision's coroutine.
    /// </summary>
    public bool seen, seenClose;

    /// <summary>
    /// Called by the host to say which player is the local one.
    /// </summary>
    public void SetLocal(bool local) => isLocal = local;
}
