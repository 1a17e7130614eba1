// Stand-in for the game's own classes that the plugin uses.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab.name == name);
}

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new();

    /// <summary>
    /// Characters are never removed from this list here, while the game removes them when they are
    /// destroyed.
    /// </summary>
    private void Awake() => s_characters.Add(this);

    public static List<Character> GetAllCharacters() => s_characters;
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new();

    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin, m_amountMax;
        public float m_chance;
        public bool m_onePerPlayer, m_levelMultiplier, m_dontScale;
    }
}

public class ZDO
{
    public int m_prefab;

    public int GetPrefab() => m_prefab;
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;

    public ZDO GetZDO() => m_zdo;
}

public static class StringExtensions
{
    // Unlike string.GetHashCode, stable across runs.
    public static int GetStableHashCode(this string text) => text.Aggregate(17, (hash, c) => hash * 31 + c);
}
