using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Harmony's patches and the stand-ins' world are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnigmasTidyCart.Tests;

/// <summary>
/// A test's world: the plug-in, loaded once as BepInEx loads it, ground, and a cart lying at the
/// origin with its back end at z -1.2 and the local player at its handle. Dispose clears all but
/// the plug-in.
/// </summary>
public abstract class Scene : IDisposable
{
    protected readonly Vagon Cart;
    protected readonly Player Player;

    protected Scene()
    {
        if (Plugin.Instance == null)
            Load();
        Prefabs.Ground();
        Cart = Prefabs.Cart(Vector3.zero, Quaternion.identity);
        Player = Prefabs.Player(new Vector3(0f, 0f, 2.4f));
    }

    protected static void Load() => new GameObject("BepInEx").AddComponent<Plugin>();

    // A wall whose face stands gap behind the cart's back end.
    protected static Piece WallBehind(float gap, float height = 3f) => Prefabs.Wall(new Vector3(0f, 0f, -1.3f - gap), height);

    // Use on the cart, as the game's player does, while the key is held.
    protected bool Use(Humanoid user, KeyCode held = KeyCode.None)
    {
        ZInput.HeldKeys.Add(held);
        try { return Cart.Interact(user, false, false); }
        finally { ZInput.HeldKeys.Clear(); }
    }

    protected static string LastMessage => MessageHud.instance.m_shown.LastOrDefault().text;

    protected static void Run(float seconds) => Engine.Step((int)(seconds / Time.deltaTime));

    public void Dispose()
    {
        foreach (GameObject go in GameObject.All.Where(g => g.transform.parent == null && g != Plugin.Instance.gameObject && g.hideFlags == HideFlags.None).ToList())
            UnityEngine.Object.Destroy(go);
        MessageHud.instance.m_shown.Clear();
    }
}
