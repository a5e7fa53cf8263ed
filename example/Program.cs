// Plays the host's part from the console: loads the plug-in as the loader does, places an enemy at
// the origin, then reads one command a line; each line is one frame, after which the plug-in gets
// Update. --client plays a multiplayer client that is not the master.
using System;
using System.Globalization;
using EnemyAwarenessMod;
using Photon.Pun;
using UnityEngine;

// A --client argument anywhere on the command line makes this a multiplayer client, and the master
// flag is set to its opposite. Without it, the console plays a single-player host.
GameManager.multiplayer = Array.IndexOf(args, "--client") >= 0;
PhotonNetwork.IsMasterClient = !GameManager.multiplayer;
GameObject host = new GameObject();
// AddComponent sends Awake at once, so the plug-in starts here, before any command is read.
EnemyAwarenessPlugin plugin = host.AddComponent<EnemyAwarenessPlugin>();
// The static instance must be this director, because each stimulus that the commands print is read
// from its lastStimulus.
EnemyDirector director = EnemyDirector.instance = new GameObject().AddComponent<EnemyDirector>();
GameObject enemy = new GameObject();
EnemyParent parent = enemy.AddComponent<EnemyParent>();
EnemyVision vision = enemy.AddComponent<EnemyVision>();
vision.VisionDistance = 20;
vision.VisionDistanceClose = 4;
vision.VisionDistanceCloseCrouch = 6;
PlayerAvatar local = new GameObject().AddComponent<PlayerAvatar>();
PlayerAvatar other = new GameObject().AddComponent<PlayerAvatar>();
// Only the first player is marked local, so the vision command can show how the local player
// differs from another player at the same distance.
local.SetLocal(true);
vision.Players = new[] { local, other };

string line;
// Input ends at end of stream or at a line that reads quit once trimmed.
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Cleared on each line, so a stimulus printed after Update comes from this frame alone.
    director.lastStimulus = null;
    // Numbers are read in invariant culture, so 1.5 parses in any locale. A missing word throws
    // IndexOutOfRangeException and bad text throws FormatException, and the catch below takes
    // both.
    float Number(int index) => float.Parse(words[index], CultureInfo.InvariantCulture);
    try
    {
        // An empty line leaves words empty, so words[0] throws and the line is reported as
        // unreadable.
        switch (words[0])
        {
            case "point":
                LevelPoint point = new GameObject().AddComponent<LevelPoint>();
                point.transform.position = new Vector3(Number(1), Number(2), Number(3));
                SemiFunc.levelPoints.Add(point);
                Console.WriteLine("Level point at " + point.transform.position);
                break;
            case "press":
                // Key names ignore case, so press r gives KeyCode.R. An unknown name throws
                // ArgumentException.
                Input.KeyDown = Enum.Parse<KeyCode>(words[1], true);
                break;
            case "wait":
                // Time moves only by this command, never by frames.
                Time.unscaledTime += Number(1);
                break;
            case "investigate":
                director.SetInvestigate(new Vector3(), Number(1), false);
                break;
            case "despawn":
                parent.respawnWait = Number(1);
                parent.Despawn();
                Console.WriteLine("DespawnedTimer: " + parent.DespawnedTimer);
                break;
            case "vision":
                // Crouching is set for both players, and only when the third word is crouch.
                local.isCrouching = other.isCrouching = words.Length > 2 && words[2] == "crouch";
                local.transform.position = new Vector3(Number(1), 0, 0);
                other.transform.position = new Vector3(0, 0, Number(1));
                // One MoveNext runs EnemyVision's coroutine once, up to its first yield, which
                // sets seen and seenClose on each player.
                vision.Vision().MoveNext();
                Console.WriteLine("Local player: " + Seen(local) + "; other player: " + Seen(other));
                break;
            default:
                throw new FormatException();
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
    {
        // Only parse errors are caught. The continue skips the frame, so Update is not sent.
        Console.WriteLine("Can't read: " + line);
        continue;
    }
    host.SendMessage("Update");
    // The key is cleared after Update, so it counts as down for one frame only.
    Input.KeyDown = null;
    if (words[0] == "press" || words[0] == "investigate")
    {
        Console.WriteLine(director.lastStimulus is { } stimulus ? "Stimulus at " + stimulus.position + ", radius " + stimulus.radius : "No stimulus");
    }
}
// Destroy sends OnDestroy at once.
UnityEngine.Object.Destroy(plugin);

// seenClose is checked first, so a player who has both flags reads seen close.
static string Seen(PlayerAvatar player) => player.seenClose ? "seen close" : player.seen ? "seen" : "not seen";
