// The example host: it plays the game and the loader; the plugin does the rest.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;

// Start builds the scene and loads the plugin, running its Awake before either event below.
var scene = Host.Start();
PrefabManager.Raise();
var live = Host.Spawn("Eikthyr");
SynchronizationManager.Raise();
// Prints all bosses again each time a line is entered; end of input stops it.
do
{
    // GetPrefab finds each boss that Start placed in the scene, and the live boss comes last.
    foreach (var boss in Host.Bosses.Select(scene.GetPrefab).Append(live))
    {
        Console.WriteLine($"{boss.name}: {Host.Describe(boss)}");
    }
}
while (Console.ReadLine() != null);

public static class Host
{
    /// <summary>
    /// Index is tier: Start pairs Bosses[3], Dragon, with Upgrader3Weapon and Upgrader3Armor.
    /// </summary>
    public static readonly string[] Bosses = { "Eikthyr", "gd_king", "Bonemass", "Dragon", "GoblinKing", "SeekerQueen", "Fader", "FrozenKing_p3" };

    // The scene, then the loader adding each plugin, which runs its Awake.
    public static ZNetScene Start()
    {
        var scene = new GameObject("_NetScene").AddComponent<ZNetScene>();
        for (var tier = 0; tier < Bosses.Length; tier++)
        {
            var boss = new GameObject(Bosses[tier]);
            boss.AddComponent<CharacterDrop>();
            scene.m_prefabs.AddRange(new[] { boss, new GameObject($"Upgrader{tier}Weapon"), new GameObject($"Upgrader{tier}Armor") });
        }
        var manager = new GameObject("BepInEx_Manager");
        // Only types marked BepInPlugin are added, and adding one runs its Awake.
        foreach (var type in Assembly.Load("BossIdols").GetTypes().Where(t => t.IsDefined(typeof(BepInPlugin))))
        {
            manager.AddComponent(type);
        }
        return scene;
    }

    public static GameObject Spawn(string boss)
    {
        var live = new GameObject(boss + "(Clone)");
        // The ZDO holds the hash of the bare boss name, not the (Clone) name.
        live.AddComponent<ZNetView>().m_zdo = new ZDO { m_prefab = boss.GetStableHashCode() };
        live.AddComponent<CharacterDrop>();
        // Its Awake puts the live boss in Character's static list.
        live.AddComponent<Character>();
        return live;
    }

    // m_amountMax is exclusive.
    public static string Describe(GameObject boss) =>
        string.Join(", ", boss.GetComponent<CharacterDrop>().m_drops.ToArray().Select(d => $"{d.m_prefab.name} {d.m_amountMin}-{d.m_amountMax - 1}"));
}
