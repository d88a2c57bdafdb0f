using HarmonyLib;
using UnityEngine;

namespace EnigmasTidyCart;

/// <summary>
/// Zeroes out every control for the local player while they are held by a cart animation.
/// </summary>
[HarmonyPatch(typeof(Player), "SetControls")]
internal static class PlayerLockPatch
{
    private static void Prefix(Player __instance,
        ref Vector3 movedir,
        ref bool attack, ref bool attackHold,
        ref bool secondaryAttack, ref bool secondaryAttackHold,
        ref bool block, ref bool blockHold,
        ref bool jump, ref bool crouch, ref bool run, ref bool autoRun,
        ref bool dodge)
    {
        // Only the local player's input is touched. Other players' SetControls calls pass through
        // unchanged.
        if (!CartMotion.Locked || __instance != Player.m_localPlayer) return;

        // The ref parameters overwrite the inputs before SetControls reads them.
        movedir = Vector3.zero;
        attack = false; attackHold = false;
        secondaryAttack = false; secondaryAttackHold = false;
        block = false; blockHold = false;
        jump = false; crouch = false; run = false; autoRun = false;
        dodge = false;
    }

    /// <summary>
    /// While a scripted walk is active, sets the player's move direction to the walk direction
    /// CartMotion asked for, after the prefix above has zeroed the controls.
    /// </summary>
    private static void Postfix(Player __instance)
    {
        if (CartMotion.Locked && CartMotion.WalkActive && __instance == Player.m_localPlayer)
        {
            // m_moveDir is private, so it is set through Traverse. Running after SetControls, this
            // overrides the zero direction it just stored.
            Traverse.Create(__instance).Field("m_moveDir").SetValue(CartMotion.WalkDir);
        }
    }
}
