/*
 * Widens enemy investigation radius, shortens respawn waits and can scale enemy vision distances
 * for the local player, all through Harmony patches that read static config entries. Awake binds
 * those entries before applying every patch in the assembly, so the patches always find them
 * bound. The SetInvestigate prefix scales every radius passed in, including the one the test key
 * sends from Update. The vision transpiler turns distance field reads inside the EnemyVision
 * coroutine into helper calls that go through ScaleVisionDistance, which reads a private flag by
 * reflection to decide whether the player is local.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace EnemyAwarenessMod
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class EnemyAwarenessPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.custom.enemyawareness";
        public const string PluginName = "Enemy Awareness Tweaks";
        public const string PluginVersion = "1.2.2";

        /// <summary>
        /// Set in Awake so the static patch code can log through this plugin's logger; before that,
        /// LogPatchInfo and LogPatchError drop their messages.
        /// </summary>
        internal static EnemyAwarenessPlugin Instance;
        internal static ConfigEntry<bool> SoundEnabled;
        internal static ConfigEntry<float> SoundMultiplier;
        internal static ConfigEntry<bool> RespawnEnabled;
        internal static ConfigEntry<float> RespawnMultiplier;
        internal static ConfigEntry<bool> TestKeyEnabled;
        internal static ConfigEntry<KeyCode> TestKey;
        internal static ConfigEntry<float> TestRadius;
        internal static ConfigEntry<bool> VisionEnabled;
        internal static ConfigEntry<float> VisionMultiplier;

        /// <summary>
        /// Looked up once by reflection; if it is null, ScaleVisionDistance returns every distance
        /// unchanged and logs one error.
        /// </summary>
        private static readonly FieldInfo LocalPlayerField = typeof(PlayerAvatar).GetField("isLocal", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Vision checks run every frame, so these sets make each player and each distinct scaling
        /// log only once.
        /// </summary>
        private static readonly HashSet<int> LoggedPlayers = new HashSet<int>();
        private static readonly HashSet<string> LoggedScales = new HashSet<string>();
        private static bool LocalFieldWarningLogged;

        private Harmony _harmony;
        /// <summary>
        /// Earliest unscaled time at which the next test key press is accepted.
        /// </summary>
        private float _nextTestTime;

        private void Awake()
        {
            Instance = this;
            // Static state is reset so logging starts fresh each time the plugin wakes.
            LoggedPlayers.Clear();
            LoggedScales.Clear();
            LocalFieldWarningLogged = false;

            SoundEnabled = Config.Bind("01 - Sound", "EnableSoundDetection", true, "Enable increased enemy investigation range.");
            SoundMultiplier = Config.Bind("01 - Sound", "SoundDetectionRangeMultiplier", 2.0f,
                new ConfigDescription("Investigation radius multiplier.", new AcceptableValueRange<float>(0.1f, 5.0f)));

            RespawnEnabled = Config.Bind("02 - Respawn", "EnableFasterRespawn", true, "Shortens enemy respawn wait. Host/singleplayer only.");
            RespawnMultiplier = Config.Bind("02 - Respawn", "RespawnTimeMultiplier", 0.5f,
                new ConfigDescription("0.5 = half the normal wait.", new AcceptableValueRange<float>(0.1f, 1.0f)));

            TestKeyEnabled = Config.Bind("03 - Test", "EnableTestKey", true, "Create an investigation stimulus at a random level point.");
            TestKey = Config.Bind("03 - Test", "TestKey", KeyCode.R, "Key used to create a test stimulus.");
            TestRadius = Config.Bind("03 - Test", "TestStimulusRadius", 35f,
                new ConfigDescription("Investigation radius for the test stimulus.", new AcceptableValueRange<float>(1f, 150f)));

            VisionEnabled = Config.Bind("04 - Vision", "EnableVisionRangeChange", false, "Change enemy vision range for the local player only.");
            VisionMultiplier = Config.Bind("04 - Vision", "VisionRangeMultiplier", 2.0f,
                new ConfigDescription("Vision distance multiplier for the local player.", new AcceptableValueRange<float>(0.1f, 5.0f)));

            // Patching comes after every Bind call, so the patches can read .Value without the
            // entries being unset.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(typeof(EnemyAwarenessPlugin).Assembly);

            Logger.LogInfo(PluginName + " " + PluginVersion + " loaded.");
            Logger.LogInfo("Local player field found: " + (LocalPlayerField != null));
            Logger.LogInfo("Vision config: Enabled=" + VisionEnabled.Value + ", Multiplier=" + VisionMultiplier.Value);
        }

        private void Update()
        {
            if (!TestKeyEnabled.Value || !Input.GetKeyDown(TestKey.Value)) return;
            // One-second cooldown on unscaled time, so it still works while Time.timeScale is
            // zero.
            if (Time.unscaledTime < _nextTestTime) return;
            _nextTestTime = Time.unscaledTime + 1f;

            // Only the host or a singleplayer game may create the stimulus; other clients just get
            // a warning.
            if (GameManager.Multiplayer() && !PhotonNetwork.IsMasterClient)
            {
                Logger.LogWarning("Test stimulus requires the host to have this mod installed.");
                return;
            }

            try
            {
                if (EnemyDirector.instance == null) return;
                List<LevelPoint> points = SemiFunc.LevelPointsGetAll();
                if (points == null || points.Count == 0)
                {
                    Logger.LogWarning("No level points available.");
                    return;
                }
                // The integer Random.Range excludes its upper bound, so the index always falls in
                // 0 to Count-1.
                LevelPoint point = points[UnityEngine.Random.Range(0, points.Count)];
                if (point == null) return;
                // The call passes through the patched SetInvestigate, so the sound multiplier
                // applies too: the default 35 with a multiplier of 2 becomes 70.
                EnemyDirector.instance.SetInvestigate(point.transform.position, TestRadius.Value, false);
                Logger.LogInfo("Test investigation stimulus created.");
            }
            catch (Exception ex)
            {
                Logger.LogError("Test stimulus failed: " + ex);
            }
        }

        /// <summary>
        /// Returns the original distance unless vision scaling is on, the player is non-null and
        /// the reflected isLocal flag reads true. For example, 20 with a multiplier of 2 gives 40.
        /// A missing field or a reflection failure also returns the original value.
        /// </summary>
        internal static float ScaleVisionDistance(float original, PlayerAvatar player)
        {
            if (!VisionEnabled.Value || player == null) return original;

            int instanceId = player.GetInstanceID();
            bool isLocal = false;
            try
            {
                if (LocalPlayerField == null)
                {
                    if (!LocalFieldWarningLogged)
                    {
                        LocalFieldWarningLogged = true;
                        LogPatchError("PlayerAvatar.isLocal field was not found.");
                    }
                    return original;
                }
                object value = LocalPlayerField.GetValue(player);
                // A null or non-bool value counts as not local.
                isLocal = value is bool b && b;
            }
            catch (Exception ex)
            {
                LogPatchError("Local player check failed: " + ex.Message);
                return original;
            }

            // Add returns false for an ID already logged, so each player logs once.
            if (LoggedPlayers.Add(instanceId))
            {
                LogPatchInfo("Vision player check: InstanceID=" + instanceId + ", isLocal=" + isLocal);
            }

            if (!isLocal) return original;

            float multiplier = VisionMultiplier.Value;
            float result = original * multiplier;
            // The "R" format keeps distinct floats distinct in the key, so every new original and
            // multiplier pair logs exactly once per player.
            string key = instanceId + "|" + original.ToString("R") + "|" + multiplier.ToString("R");
            if (LoggedScales.Add(key))
            {
                LogPatchInfo("VISION APPLIED: original=" + original + ", multiplier=" + multiplier + ", result=" + result);
            }

            return result;
        }

        internal static void LogPatchInfo(string message)
        {
            Instance?.Logger.LogInfo(message);
        }

        internal static void LogPatchError(string message)
        {
            Instance?.Logger.LogError(message);
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }
    }

    [HarmonyPatch(typeof(EnemyDirector), "SetInvestigate")]
    internal static class EnemyDirectorSetInvestigatePatch
    {
        /// <summary>
        /// Multiplies the radius for every caller before the original method runs, for example 10
        /// times 2 gives 20. The null check turns the patch into a no-op when the entry is unset.
        /// </summary>
        private static void Prefix(ref float radius)
        {
            if (EnemyAwarenessPlugin.SoundEnabled != null && EnemyAwarenessPlugin.SoundEnabled.Value)
            {
                radius *= EnemyAwarenessPlugin.SoundMultiplier.Value;
            }
        }
    }

    [HarmonyPatch(typeof(EnemyParent), "Despawn")]
    internal static class EnemyParentDespawnPatch
    {
        private static void Postfix(EnemyParent __instance)
        {
            if (EnemyAwarenessPlugin.RespawnEnabled == null || !EnemyAwarenessPlugin.RespawnEnabled.Value) return;
            // On non-host clients the timer is left alone.
            if (GameManager.Multiplayer() && !PhotonNetwork.IsMasterClient) return;
            // The scaled wait is clamped to at least one second: 60 times 0.5 gives 30, but 1.5
            // times 0.5 gives 0.75, which becomes 1.
            __instance.DespawnedTimer = Mathf.Max(1f, __instance.DespawnedTimer * EnemyAwarenessPlugin.RespawnMultiplier.Value);
        }
    }

    [HarmonyPatch]
    internal static class EnemyVisionCoroutinePatch
    {
        /// <summary>
        /// Throws when the nested type or its MoveNext cannot be found, so Harmony fails this patch
        /// instead of patching some other method.
        /// </summary>
        private static MethodBase TargetMethod()
        {
            Type coroutineType = typeof(EnemyVision).GetNestedType("<Vision>d__39", BindingFlags.NonPublic);
            if (coroutineType == null) throw new MissingMethodException("EnemyVision.<Vision>d__39 was not found.");
            MethodInfo moveNext = coroutineType.GetMethod("MoveNext", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (moveNext == null) throw new MissingMethodException("EnemyVision coroutine MoveNext was not found.");
            return moveNext;
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            int replaced = 0;

            for (int i = 0; i < code.Count - 1; i++)
            {
                // Looks for the pattern ldloc.1 followed by an ldfld of an EnemyVision field, the
                // instance-then-field read of a vision distance.
                if (code[i].opcode != OpCodes.Ldloc_1) continue;
                if (code[i + 1].opcode != OpCodes.Ldfld) continue;
                FieldInfo field = code[i + 1].operand as FieldInfo;
                if (field == null || field.DeclaringType != typeof(EnemyVision)) continue;

                MethodInfo helper = null;
                if (field.Name == "VisionDistance")
                {
                    helper = AccessTools.Method(typeof(EnemyVisionCoroutinePatch), nameof(GetVisionDistance));
                }
                else if (field.Name == "VisionDistanceClose")
                {
                    helper = AccessTools.Method(typeof(EnemyVisionCoroutinePatch), nameof(GetVisionDistanceClose));
                }
                else if (field.Name == "VisionDistanceCloseCrouch")
                {
                    helper = AccessTools.Method(typeof(EnemyVisionCoroutinePatch), nameof(GetVisionDistanceCloseCrouch));
                }

                if (helper == null) continue;

                // Replaces the field load with a load of local slot 18, so the stack holds the
                // EnemyVision and then that local, matching the helper's (vision, player)
                // parameters.
                CodeInstruction replacement = new CodeInstruction(OpCodes.Ldloc_S, (byte)18);
                // Labels and exception blocks move to the replacement, so branches that targeted
                // the old ldfld still land at the same spot.
                replacement.labels.AddRange(code[i + 1].labels);
                replacement.blocks.AddRange(code[i + 1].blocks);
                code[i + 1] = replacement;
                code.Insert(i + 2, new CodeInstruction(OpCodes.Call, helper));
                replaced++;
                // Skips past the rewritten instruction and the inserted call so they are not
                // scanned again.
                i += 2;
            }

            EnemyAwarenessPlugin.LogPatchInfo("EnemyVision transpiler patched distance checks: " + replaced);
            // A count of zero means no distance read matched and vision scaling has no effect, so
            // this logs as an error.
            if (replaced == 0)
            {
                EnemyAwarenessPlugin.LogPatchError("EnemyVision transpiler could not find distance fields.");
            }
            return code;
        }

        /// <summary>
        /// Reads the original field, then scales it the same way as the two helpers below; each
        /// exists so the transpiler can call a static method in place of one field read.
        /// </summary>
        private static float GetVisionDistance(EnemyVision vision, PlayerAvatar player)
        {
            return EnemyAwarenessPlugin.ScaleVisionDistance(vision.VisionDistance, player);
        }

        private static float GetVisionDistanceClose(EnemyVision vision, PlayerAvatar player)
        {
            return EnemyAwarenessPlugin.ScaleVisionDistance(vision.VisionDistanceClose, player);
        }

        private static float GetVisionDistanceCloseCrouch(EnemyVision vision, PlayerAvatar player)
        {
            return EnemyAwarenessPlugin.ScaleVisionDistance(vision.VisionDistanceCloseCrouch, player);
        }
    }
}
