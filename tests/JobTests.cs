/*
 * Drives the example host through the plugin's jobs and checks the drops it leaves. xUnit builds a
 * new JobTests for each test, so each test gets its own temporary working directory and config
 * file, a fresh console capture, and a newly started host whose plugin has just run Awake. Tests
 * then raise events, set config values or edit the file, and read the results through
 * Host.Describe or the log.
 */
using System;
using System.IO;
using System.Threading;
using Jotunn.Managers;
using Xunit;
using Plugin = BossIdols.BossIdols;

// One test a job, in one class as they share static state.
public class JobTests
{
    private readonly StringWriter _log = new();
    private readonly ZNetScene _scene;

    public JobTests()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Console.SetOut(_log);
        _scene = Host.Start();
    }

    private string ConfigFile => $"BepInEx/config/{Plugin.PluginGUID}.cfg";

    private string Idols(string boss) => Host.Describe(_scene.GetPrefab(boss));

    [Fact]
    public void Load()
    {
        Assert.Matches("(?s)General.*Enabled = True.*MinPerIdol = 1.*MaxPerIdol = 3", File.ReadAllText(ConfigFile));
        Assert.Contains("BossIdols has landed", _log.ToString());
    }

    [Fact]
    public void IdolDrops()
    {
        var drops = _scene.GetPrefab("Dragon").GetComponent<CharacterDrop>().m_drops;
        // A drop that is already there, so the test can check that the idols are appended after
        // it.
        drops.Add(new CharacterDrop.Drop { m_prefab = _scene.m_prefabs[0] });
        // With Fader and Upgrader7Armor gone, 7 bosses remain and tier 7 lacks its armor: 7 × 2 −
        // 1 = 13 drops.
        _scene.m_prefabs.RemoveAll(prefab => prefab.name == "Fader" || prefab.name == "Upgrader7Armor");
        PrefabManager.Raise();
        for (var tier = 0; tier < 6; tier++)
        {
            Assert.EndsWith($"Upgrader{tier}Weapon 1-3, Upgrader{tier}Armor 1-3", Idols(Host.Bosses[tier]));
        }
        Assert.Equal((3, 1f, false, false, true), (drops.Count, drops[2].m_chance, drops[2].m_onePerPlayer, drops[2].m_levelMultiplier, drops[2].m_dontScale));
        Assert.Contains("Added 13 boss idol drops (1-3 each)", _log.ToString());
    }

    [Fact]
    public void SettingChange()
    {
        Plugin.MinPerIdol.Value = 2;
        // A max below the min must come out as 2-2, so the range is raised to the min.
        Plugin.MaxPerIdol.Value = 1;
        var idols = Idols("gd_king");
        ZNetScene.instance = null;
        Plugin.MinPerIdol.Value = 5;
        Assert.Equal("Upgrader1Weapon 2-2, Upgrader1Armor 2-2", idols);
        Assert.Equal(idols, Idols("gd_king"));
    }

    [Fact]
    public void Disable()
    {
        PrefabManager.Raise();
        Plugin.Enabled.Value = false;
        Assert.Equal("", Idols("Bonemass"));
        Assert.Contains("Disabled; boss idol drops removed", _log.ToString());
        Plugin.Enabled.Value = true;
        Assert.Equal("Upgrader2Weapon 1-3, Upgrader2Armor 1-3", Idols("Bonemass"));
    }

    [Fact]
    public void LiveBosses()
    {
        var live = Host.Spawn("Dragon");
        Plugin.MinPerIdol.Value = 2;
        Assert.Equal("Upgrader3Weapon 2-3, Upgrader3Armor 2-3", Host.Describe(live));
    }

    [Fact]
    public void HandEdit()
    {
        File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace("MaxPerIdol = 3", "MaxPerIdol = 7"));
        // Waits up to ten seconds for the watcher's delayed reload.
        SpinWait.SpinUntil(() => Idols("Fader").Contains("1-7"), 10000);
        Assert.Equal("Upgrader6Weapon 1-7, Upgrader6Armor 1-7", Idols("Fader"));
    }

    [Fact]
    public void ServerSync()
    {
        // No PrefabManager.Raise runs here, so the 1-3 idols must come from the sync handler.
        SynchronizationManager.Raise();
        Assert.Equal("Upgrader6Weapon 1-3, Upgrader6Armor 1-3", Idols("Fader"));
    }
}
