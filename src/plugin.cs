/*
 * Loads as a BepInEx plugin: Awake stores the logger and instance in statics, binds the
 * player-facing settings to the config file, then applies every Harmony patch in the assembly, and
 * OnDestroy removes them again. Other code reads settings through these static fields, so Awake
 * must run before any patched method uses them. Fixed<T> holds internal constants behind the same
 * .Value access as a config entry, so a value can move between the two kinds without changing the
 * code that reads it.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace EnigmasTidyCart;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "DallaNo.EnigmasTidyCart";
    public const string PluginName = "Enigma's Tidy Cart";
    public const string PluginVersion = "0.1.15";

    internal static ManualLogSource Log;
    internal static Plugin Instance;

    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<float> MinWallHeight;
    internal static ConfigEntry<float> StowedTiltDegrees;
    internal static ConfigEntry<KeyCode> StowModifierKey;
    internal static ConfigEntry<float> ClearanceHeight;
    internal static ConfigEntry<float> TipSeconds;
    internal static ConfigEntry<bool> StowThumbsUp;
    internal static ConfigEntry<bool> UnstowThumbsUp;

    // Fixed internals the player should not have to think about.
    internal static readonly Fixed<float> WallCheckDistance = new Fixed<float>(0.7f);
    internal static readonly Fixed<float> SecondRayAngle = new Fixed<float>(15f);
    internal static readonly Fixed<bool> RequireBothRays = new Fixed<bool>(false);
    /// <summary>
    /// Read by the Vagon.Awake layout-logging postfix, which checks only this flag and ignores
    /// Enabled.
    /// </summary>
    internal static readonly Fixed<bool> LogCartLayout = new Fixed<bool>(false);
    /// <summary>
    /// While false, CartState.HandleInteract skips its per-press diagnostic log line.
    /// </summary>
    internal static readonly Fixed<bool> LogInteractions = new Fixed<bool>(false);
    internal static readonly Fixed<bool> LogInput = new Fixed<bool>(false);
    internal static readonly Fixed<float> ClearanceTolerance = new Fixed<float>(0.1f);
    internal static readonly Fixed<float> TurnSeconds = new Fixed<float>(1.0f);
    internal static readonly Fixed<float> CrouchSeconds = new Fixed<float>(0.6f);
    internal static readonly Fixed<float> EquipSeconds = new Fixed<float>(1.2f);
    internal static readonly Fixed<float> WalkDelaySeconds = new Fixed<float>(0.5f);
    internal static readonly Fixed<float> UnstowTipDelaySeconds = new Fixed<float>(0f);
    internal static readonly Fixed<float> StandDistance = new Fixed<float>(0.05f);
    internal static readonly Fixed<bool> RealWalk = new Fixed<bool>(true);
    internal static readonly Fixed<float> UpperSideForgiveness = new Fixed<float>(0.15f);
    internal static readonly Fixed<bool> LogStowCheck = new Fixed<bool>(false);

    /// <summary>
    /// Kept so OnDestroy can undo exactly the patches applied in Awake.
    /// </summary>
    private Harmony _harmony;

    private void Awake()
    {
        Log = Logger;
        Instance = this;

        // Enabled gates CartState's interaction and hover handling; when false both return early
        // and carts behave as in the unmodded game.
        Enabled = Config.Bind("General", "Enabled", true,
            "Turn the whole mod on or off. Use (E) unstows a stowed cart. Shift + Use stows an empty cart.");
        MinWallHeight = Config.Bind("Wall check", "MinimumWallHeight", 2f,
            "Walls shorter than this (meters) do not count. Uses the whole piece, not where the ray lands.");
        StowedTiltDegrees = Config.Bind("Stowed pose", "StowedTiltDegrees", 115f,
            "How far the cart tips over (degrees from lying flat). 90 stands it straight up on its back end. More leans it back against the wall (the top rim of the bed at the handle end rests on the wall). Limited to 90 to 130.");
        // CartState.HandleInteract ORs this key's state into the game's alt flag, so either one
        // triggers stowing.
        StowModifierKey = Config.Bind("General", "StowModifierKey", KeyCode.LeftShift,
            "Holding this key while pressing Use stows the cart. The game's own Alt Place binding (and the gamepad alt button) also work.");
        ClearanceHeight = Config.Bind("Wall check", "ClearanceHeight", 3f,
            "Height (meters) above the standing cart's base up to which a floor or ceiling counts as clear, measured to the floor's TOP surface. A floor whose top is at this height or higher is fine, one lower blocks. The cart stands about 3.25 m tall, so its top clips into a floor at 3.0 m. The floor's thickness (0.13 m) is subtracted automatically.");
        TipSeconds = Config.Bind("Animation", "TipSeconds", 1.6f,
            "How long (seconds) the cart takes to tip up (stow) or back down (unstow).");
        StowThumbsUp = Config.Bind("Animation", "StowThumbsUp", true,
            "Do the thumbs up emote at the end of stowing.");
        UnstowThumbsUp = Config.Bind("Animation", "UnstowThumbsUp", false,
            "Do the thumbs up emote at the end of unstowing.");

        _harmony = new Harmony(PluginGuid);
        // PatchAll applies every [HarmonyPatch] class in this assembly, including the Vagon and
        // Container Interact and hover patches, the Player.SetControls lock and the two
        // Vagon.Awake postfixes.
        _harmony.PatchAll();

        Log.LogInfo($"{PluginName} {PluginVersion} loaded.");
    }

    private void OnDestroy()
    {
        // The null check covers Awake having stopped before the Harmony instance existed;
        // UnpatchSelf removes only patches registered under this plugin's GUID.
        _harmony?.UnpatchSelf();
    }
}

/// <summary>
/// A value the player does not see in any menu. Stands in for a config entry with nothing
/// between them, so the code reads the same way as if it were a config entry: ".Value".
/// </summary>
internal sealed class Fixed<T>
{
    /// <summary>
    /// Set once in the constructor; for a reference type only the reference is fixed, not the
    /// object it points to.
    /// </summary>
    public readonly T Value;
    public Fixed(T value) { Value = value; }
}
