/*
 * Adds each boss's two matching idols, a Battle and a Protection one chosen by tier, to that
 * boss's drop table, with counts taken from three admin-only config entries. Awake binds the
 * config and hooks IdolDrops.Apply to prefab registration. Apply then reruns on server config sync
 * and on every setting change, so each run must give the same result as the first. Each run strips
 * drops whose prefab is one of the boss's idols and re-adds the current set, both on the boss
 * prefab and on already-spawned bosses. When disabled, the strip still runs, which removes the
 * idol drops.
 */
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace BossIdols
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class BossIdols : BaseUnityPlugin
    {
        public const string PluginGUID = "com.ixlazo.bossidols";
        public const string PluginName = "BossIdols";
        public const string PluginVersion = "1.0.0";

        // Configuration
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<int> MinPerIdol;
        public static ConfigEntry<int> MaxPerIdol;

        /// <summary>
        /// Kept in a field so the watcher object stays referenced after Awake returns.
        /// </summary>
        private ConfigFileWatcher _configWatcher;

        private void Awake()
        {
            BindConfig();
            _configWatcher = new ConfigFileWatcher(Config, 1000L);
            PrefabManager.OnPrefabsRegistered += IdolDrops.Apply;
            Jotunn.Logger.LogInfo("BossIdols has landed");
        }

        private void BindConfig()
        {
            // Every entry gets IsAdminOnly, so Jotunn syncs its value from the server and only
            // admins can change it.
            ConfigDescription Synced(string description, AcceptableValueBase range) =>
                new ConfigDescription(description, range, new ConfigurationManagerAttributes { IsAdminOnly = true });

            Enabled = Config.Bind("General", "Enabled", true, Synced("Whether bosses drop their biome's Battle and Protection Idols.", null));
            MinPerIdol = Config.Bind("General", "MinPerIdol", 1, Synced("Minimum number of each idol (Battle and Protection, rolled separately) a boss drops.", new AcceptableValueRange<int>(1, 100)));
            MaxPerIdol = Config.Bind("General", "MaxPerIdol", 3, Synced("Maximum number of each idol (Battle and Protection, rolled separately) a boss drops. Values below MinPerIdol are treated as MinPerIdol.", new AcceptableValueRange<int>(1, 100)));

            // Re-applies once the server's values arrive, since the drops built from local values
            // would otherwise remain.
            SynchronizationManager.OnConfigurationSynchronized += (_, _) => IdolDrops.Apply();
            Enabled.SettingChanged += (_, _) => IdolDrops.Apply();
            MinPerIdol.SettingChanged += (_, _) => IdolDrops.Apply();
            MaxPerIdol.SettingChanged += (_, _) => IdolDrops.Apply();
        }
    }

    internal static class IdolDrops
    {
        // Boss prefabs paired with the tier of their idols, in progression order.
        private static readonly (string Prefab, int Tier)[] Bosses =
        {
            ("Eikthyr", 0),
            ("gd_king", 1), // The Elder
            ("Bonemass", 2),
            ("Dragon", 3),  // Moder
            ("GoblinKing", 4),
            ("SeekerQueen", 5), // Queen
            ("Fader", 6),
            ("FrozenKing_p3", 7),
        };

        public static void Apply()
        {
            // Apply can fire before the scene exists, for example when a setting changes at the
            // menu. With no ZNetScene there are no prefabs to look up, so it returns and a later
            // call does the work.
            if (!ZNetScene.instance) return;

            var enabled = BossIdols.Enabled.Value;
            var min = BossIdols.MinPerIdol.Value;
            // Example: with MinPerIdol 5 and MaxPerIdol 2, max becomes 5, so each idol drops
            // exactly 5.
            var max = Mathf.Max(min, BossIdols.MaxPerIdol.Value);

            var total = 0;
            foreach (var (bossPrefab, tier) in Bosses)
            {
                var bossObject = ZNetScene.instance.GetPrefab(bossPrefab);
                var characterDrop = bossObject ? bossObject.GetComponent<CharacterDrop>() : null;
                if (!characterDrop)
                {
                    Jotunn.Logger.LogWarning($"Boss prefab '{bossPrefab}' or its CharacterDrop not found, skipping");
                    continue;
                }

                var idols = new List<GameObject>();
                // Tier 3 gives Upgrader3Weapon and Upgrader3Armor.
                foreach (var idolPrefab in new[] { $"Upgrader{tier}Weapon", $"Upgrader{tier}Armor" })
                {
                    var idol = ZNetScene.instance.GetPrefab(idolPrefab);
                    if (idol) idols.Add(idol);
                    else Jotunn.Logger.LogWarning($"Idol prefab '{idolPrefab}' not found, skipping it for {bossPrefab}");
                }

                // When disabled this list stays empty, so SetIdolDrops only removes.
                var drops = new List<CharacterDrop.Drop>();
                if (enabled)
                {
                    foreach (var idol in idols)
                    {
                        // With the defaults 1 and 3, the stored range is 1 to 4, which rolls 1, 2
                        // or 3.
                        drops.Add(new CharacterDrop.Drop
                        {
                            m_prefab = idol,
                            m_amountMin = min,
                            m_amountMax = max + 1, // Unity's Random.Range upper bound for ints is exclusive
                            m_chance = 1f,
                            m_onePerPlayer = false,
                            m_levelMultiplier = false,
                            m_dontScale = true,
                        });
                    }
                }

                SetIdolDrops(characterDrop, idols, drops);
                // Counts entries added to prefabs: two per boss when both idols are found. Spawned
                // copies are not counted.
                total += drops.Count;

                // Already-spawned copies of this boss keep their own drop list,
                // so swap the idol drops on their live CharacterDrops too.
                var stableHash = bossPrefab.GetStableHashCode();
                foreach (var character in Character.GetAllCharacters())
                {
                    if (!character.TryGetComponent<ZNetView>(out var netView)) continue;
                    // The ZDO stores the stable hash of the prefab name, which ties the instance
                    // to this boss. A null ZDO compares unequal and is skipped.
                    if (netView.GetZDO()?.GetPrefab() != stableHash) continue;

                    if (character.TryGetComponent<CharacterDrop>(out var instanceDrop))
                        SetIdolDrops(instanceDrop, idols, drops);
                }
            }

            Jotunn.Logger.LogInfo(enabled ? $"Added {total} boss idol drops ({min}-{max} each)" : "Disabled; boss idol drops removed");
        }

        private static void SetIdolDrops(CharacterDrop characterDrop, List<GameObject> idols, List<CharacterDrop.Drop> drops)
        {
            // Remove the boss's previously injected idol drops (matched by idol prefab, so only the
            // idols count) before re-adding the currently configured set.
            characterDrop.m_drops.RemoveAll(drop => idols.Contains(drop.m_prefab));
            // Removal matches only the idols that were found, so an idol missing from the scene is
            // neither removed nor re-added.
            characterDrop.m_drops.AddRange(drops);
        }
    }
}
