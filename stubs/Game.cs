// Stand-ins for the game's own classes that the plug-in patches or calls (the game can't be had
// here). Their behaviour is plain. Patched methods are not inlined, so the patches take.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Vagon : MonoBehaviour
{
    public string m_name = "$item_cart";
    public Container m_container;
    // Where the user takes hold of the cart, at the handle end.
    public Transform m_attachPoint;
    private Humanoid m_attachedTo;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }

    public bool IsAttached() => m_attachedTo != null;

    // Use attaches the cart to the user, or lets it go.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        m_attachedTo = m_attachedTo == character ? null : character;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() =>
        Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] " + (IsAttached() ? "Let go" : "Attach"));
}

public class Container : MonoBehaviour
{
    public string m_name = "$piece_chest";
    public bool m_open;
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        m_open = true;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] Open");
}

public class Inventory
{
    private readonly List<string> m_items = new List<string>();

    public void AddItem(string name) => m_items.Add(name);
    public int NrOfItems() => m_items.Count;
}

public class Humanoid : MonoBehaviour
{
    public void Message(MessageHud.MessageType type, string msg) => MessageHud.instance.ShowMessage(type, msg);
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    // The move input this player sends each frame: none unless a test sets some.
    public Vector3 m_input;
    public float m_walkSpeed = 2f;
    public bool m_handItemsHidden;
    public bool m_crouching;
    public string m_emote = "";
    private Vector3 m_moveDir;

    // The input goes through SetControls each frame, as the game's controller sends it, then the
    // player moves the way SetControls left it.
    private void Update()
    {
        SetControls(m_input, false, false, false, false, false, false, false, false, false, false, false);
        transform.position += m_moveDir * (m_walkSpeed * Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold,
        bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge)
    {
        m_moveDir = movedir;
    }

    public void HideHandItems() => m_handItemsHidden = true;
    public void ShowHandItems() => m_handItemsHidden = false;
    public void SetCrouch(bool crouch) => m_crouching = crouch;
    public void StartEmote(string emote) => m_emote = emote;
}

public class Piece : MonoBehaviour
{
    public bool m_placedByPlayer;

    public bool IsPlacedByPlayer() => m_placedByPlayer;
}

// The network's copy of an object's state. It outlives the object, so an object made again on a
// saved ZDO reads what was set before.
public class ZDO
{
    private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

    public bool GetBool(string name, bool defaultValue = false) => m_bools.TryGetValue(name, out bool value) ? value : defaultValue;
    public void Set(string name, bool value) => m_bools[name] = value;
}

public class ZNetView : MonoBehaviour
{
    // A prefab made on a saved ZDO sets it before Awake; otherwise Awake makes a new one.
    public ZDO m_zdo;
    public bool m_owner;

    private void Awake() => m_zdo ??= new ZDO();

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public void ClaimOwnership() => m_owner = true;
}

public static class ZInput
{
    // The keys the host holds down.
    public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();

    public static bool GetKey(KeyCode key, bool logWarning = true) => HeldKeys.Contains(key);
}

public class MessageHud
{
    public enum MessageType
    {
        Center
    }

    public static readonly MessageHud instance = new MessageHud();
    // The last messages shown, the newest last.
    public readonly List<(MessageType type, string text)> m_shown = new List<(MessageType, string)>();

    public void ShowMessage(MessageType type, string text)
    {
        m_shown.Add((type, text));
        if (m_shown.Count > 10) m_shown.RemoveAt(0);
    }
}

public class Localization
{
    public static readonly Localization instance = new Localization();
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>
    {
        ["KEY_Use"] = "E",
        ["item_cart"] = "Cart",
        ["piece_chest"] = "Chest"
    };

    // Replaces each $token it knows, and leaves the others as they are.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}
