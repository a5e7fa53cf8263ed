// Each test loads the plug-in as the loader does, plays the game's calls, then destroys the plug-in.
// The tests share static state and Harmony's patches, so they sit in one class and run in turn.
using System;
using System.IO;
using System.Text.RegularExpressions;
using EnemyAwarenessMod;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit makes a new instance for each test and calls Dispose after it, so the constructor resets
/// the static state that a previous test changed.
/// </summary>
public sealed class PluginTests : IDisposable
{
    /// <summary>
    /// BaseUnityPlugin opens BepInEx/config/GUID.cfg under the current folder, so this is the
    /// plug-in's settings file.
    /// </summary>
    private const string SettingsPath = "BepInEx/config/com.custom.enemyawareness.cfg";
    /// <summary>
    /// The plug-in's logger writes to the console, which the constructor points here so that tests
    /// can search what was logged.
    /// </summary>
    private readonly StringWriter _log = new StringWriter();
    private readonly EnemyDirector _director = new GameObject().AddComponent<EnemyDirector>();
    private GameObject _pluginObject;
    private EnemyAwarenessPlugin _plugin;

    public PluginTests()
    {
        Console.SetOut(_log);
        // SetInvestigate writes lastStimulus on this director, which the helpers read back.
        EnemyDirector.instance = _director;
        GameManager.multiplayer = false;
        PhotonNetwork.IsMasterClient = false;
        SemiFunc.levelPoints.Clear();
        // The press test measures its 0.9 and 1 second steps from this time.
        Time.unscaledTime = 100;
    }

    public void Dispose()
    {
        // A test that never loaded the plug-in has nothing to destroy.
        if (_plugin != null) UnityEngine.Object.Destroy(_plugin);
    }

    // Writes these lines as the settings file, then loads the plug-in anew.
    private void Load(params string[] settings)
    {
        // The previous plug-in is destroyed first, so only the patches of the one loaded here act.
        Dispose();
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
        // The file is overwritten. With no lines it is empty, so every setting takes its default.
        File.WriteAllLines(SettingsPath, settings);
        _pluginObject = new GameObject();
        _plugin = _pluginObject.AddComponent<EnemyAwarenessPlugin>();
    }

    private float? Investigate(float radius)
    {
        _director.SetInvestigate(new Vector3(), radius, false);
        // Null when nothing reached the director.
        return _director.lastStimulus?.radius;
    }

    // Plays one frame with the key down and returns the stimulus it created, if any.
    private (Vector3 position, float radius)? Press(KeyCode key)
    {
        // Cleared first, so a null result means this frame created no stimulus.
        _director.lastStimulus = null;
        Input.KeyDown = key;
        _pluginObject.SendMessage("Update");
        Input.KeyDown = null;
        return _director.lastStimulus;
    }

    private static float Despawn(float wait)
    {
        // A new enemy on each call, so no earlier timer carries over.
        EnemyParent enemy = new GameObject().AddComponent<EnemyParent>();
        enemy.respawnWait = wait;
        enemy.Despawn();
        return enemy.DespawnedTimer;
    }

    private static void PlaceLevelPoint(Vector3 position)
    {
        LevelPoint point = new GameObject().AddComponent<LevelPoint>();
        point.transform.position = position;
        SemiFunc.levelPoints.Add(point);
    }

    [Fact]
    public void LoadBindsTheSettingsFileAndAppliesEveryPatch()
    {
        Load("[01 - Sound]", "SoundDetectionRangeMultiplier = 3", "[04 - Vision]", "EnableVisionRangeChange = true");

        string log = _log.ToString();
        Assert.Contains("Enemy Awareness Tweaks 1.2.2 loaded.", log);
        Assert.Contains("Local player field found: True", log);
        Assert.Contains("Vision config: Enabled=True, Multiplier=2", log);
        Assert.Contains("EnemyVision transpiler patched distance checks: 3", log);
        // Bind writes back every bound entry, so TestKey appears with its default even though the
        // file written by Load did not hold it.
        Assert.Contains("TestKey = R", File.ReadAllText(SettingsPath));
        // The file's multiplier of 3 turns a radius of 10 into 30.
        Assert.Equal(30f, Investigate(10));
    }

    [Fact]
    public void SoundMultipliesEveryRadiusUnlessDisabled()
    {
        Load();
        // With default settings a radius of 10 doubles to 20.
        Assert.Equal(20f, Investigate(10));

        Load("[01 - Sound]", "EnableSoundDetection = false");
        Assert.Equal(10f, Investigate(10));
    }

    [Fact]
    public void RespawnWaitShrinksToAtLeastOneSecondOnlyOnTheHost()
    {
        Load();
        // 60 halves to 30. Half of 1.5 is 0.75, which is raised to the one-second floor.
        Assert.Equal(30f, Despawn(60));
        Assert.Equal(1f, Despawn(1.5f));

        GameManager.multiplayer = true;
        // A client that is not the master keeps the full 60 seconds.
        Assert.Equal(60f, Despawn(60));
        PhotonNetwork.IsMasterClient = true;
        Assert.Equal(30f, Despawn(60));

        Load("[02 - Respawn]", "EnableFasterRespawn = false");
        Assert.Equal(60f, Despawn(60));
    }

    [Fact]
    public void TestKeyCreatesAStimulusAtALevelPointOncePerSecond()
    {
        Load();
        PlaceLevelPoint(new Vector3(1, 2, 3));

        // The stimulus lands on the only level point, with a radius of 70.
        Assert.Equal((new Vector3(1, 2, 3), 70f), Press(KeyCode.R));
        Time.unscaledTime = 100.9f;
        // 0.9 seconds after the last stimulus, the key is refused.
        Assert.Null(Press(KeyCode.R));
        Time.unscaledTime = 101f;
        // A press exactly one second after the stimulus at 100 is accepted, so the refused press
        // at 100.9 did not restart the wait.
        Assert.NotNull(Press(KeyCode.R));
        Time.unscaledTime = 105f;
        // T is not the test key.
        Assert.Null(Press(KeyCode.T));
    }

    [Fact]
    public void TestKeyDoesNothingForAClientWithoutLevelPointsOrWhenDisabled()
    {
        Load();
        GameManager.multiplayer = true;
        Assert.Null(Press(KeyCode.R));
        Assert.Contains("[Warning: Enemy Awareness Tweaks] Test stimulus requires the host to have this mod installed.", _log.ToString());

        PhotonNetwork.IsMasterClient = true;
        // Five seconds on, so the one-second wait cannot be why this press yields nothing.
        Time.unscaledTime = 105;
        Assert.Null(Press(KeyCode.R));
        Assert.Contains("No level points available.", _log.ToString());

        Load("[03 - Test]", "EnableTestKey = false");
        PlaceLevelPoint(new Vector3());
        // As above, the time moves on, so that only the disabled setting can explain the null.
        Time.unscaledTime = 110;
        Assert.Null(Press(KeyCode.R));
    }

    [Fact]
    public void VisionScalesEachDistanceForTheLocalPlayerOnlyAndLogsOnce()
    {
        EnemyVision vision = new GameObject().AddComponent<EnemyVision>();
        vision.VisionDistance = 20;
        vision.VisionDistanceClose = 4;
        vision.VisionDistanceCloseCrouch = 6;
        PlayerAvatar local = new GameObject().AddComponent<PlayerAvatar>();
        PlayerAvatar other = new GameObject().AddComponent<PlayerAvatar>();
        local.SetLocal(true);
        vision.Players = new[] { local, other };
        // At 30, both players are beyond the unscaled distances of 20, 4 and 6.
        local.transform.position = new Vector3(30, 0, 0);
        other.transform.position = new Vector3(0, 0, 30);

        Load();
        vision.Vision().MoveNext();
        Assert.False(local.seen || other.seen);

        Load("[04 - Vision]", "EnableVisionRangeChange = true");
        vision.Vision().MoveNext();
        vision.Vision().MoveNext();
        // The log expects a multiplier of 2, so the local player's 20 becomes 40 and reaches 30,
        // while the other player's 20 does not.
        Assert.True(local.seen);
        Assert.False(other.seen);

        // Crouching at 7: 6 and 4 double for the local player alone.
        local.isCrouching = other.isCrouching = true;
        local.transform.position = new Vector3(7, 0, 0);
        other.transform.position = new Vector3(0, 0, 7);
        // At 7 the local player's doubled distances of 12 and 8 both reach, and the other player's
        // 6 and 4 do not.
        vision.Vision().MoveNext();
        Assert.True(local.seen && local.seenClose);
        Assert.False(other.seen || other.seenClose);

        string log = _log.ToString();
        Assert.Equal(2, Regex.Matches(log, "Vision player check").Count);
        // Three passes ran with the change enabled, and the test expects three applied lines.
        Assert.Equal(3, Regex.Matches(log, "VISION APPLIED").Count);
    }

    [Fact]
    public void UnloadRemovesThePatches()
    {
        Load();
        Dispose();
        // Once the plug-in is destroyed, the radius of 10 reaches the director unchanged.
        Assert.Equal(10f, Investigate(10));
    }
}
